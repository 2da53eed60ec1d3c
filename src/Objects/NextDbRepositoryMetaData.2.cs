/*
 * Declares the Repository table schema, its column index constants, one Delete link to master
 * sources and an empty trigger list for the record layer. The table, links and triggers live in
 * static fields that all instances share; only the long-to-int column array belongs to each
 * instance.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbRepositoryMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is a column's position in the TableData array; NextDbRepository reaches
        /// the same columns by their names instead.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnContact = 2;
        public const int ColumnAddress = 3;
        public const int ColumnPhone = 4;
        public const int ColumnEmail = 5;
        public const int ColumnCreateDate = 6;
        public const int ColumnUpdateDate = 7;
        public const int ColumnUID = 8;

        private static NextDbTable TableData = new NextDbTable(
                "Repository",
                "Repositories",
                new DbColumn[] 
                { 
                    new DbColumn("ID", ColumnType.Long, 0, IndexType.Unique, LoadType.Eager) { AllowDBNull = false },
                    new DbColumn("Name", ColumnType.String, 1001, IndexType.None, LoadType.Eager),
                    new DbColumn("Contact", ColumnType.String, 1001, IndexType.None, LoadType.Eager),
                    new DbColumn("Address", ColumnType.String, 1001, IndexType.None, LoadType.Eager),
                    new DbColumn("Phone", ColumnType.String, 1001, IndexType.None, LoadType.Eager),
                    new DbColumn("Email", ColumnType.String, 1001, IndexType.None, LoadType.Eager),
                    new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Eager),
                    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Unique, LoadType.Eager),
                    new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Eager) { AllowDBNull = false }, 
                });

        private static VELBELIO.Data.DB.DbLink[] LinkData;

        public static DbTable Table
        {
            get
            {
                return TableData;
            }
        }

        DbTable IDbDataObjectMetaData.Table
        {
            get 
            {
                return TableData;
            }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            get
            {
                // Forwards to the static Link, so both paths return the same array built on first
                // access.
                return NextDbRepositoryMetaData.Link;
            }
        }

        public static DbLink[] Link 
        {
            get 
            {
                if (LinkData == null)
                {
                    // A single link to the MasterSource object through its column 6, with Delete
                    // as the removal behavior.
                    LinkData = new DbLink[]
										{
                        new DbLink(NextDbUtil.MasterSource, 6, LinkRemove.Delete) 
                    };
                }
                return LinkData;
            }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get
            {
                return NextDbRepositoryMetaData.TriggersData;
            }
        }

		/// <summary>
		/// Empty, so no trigger runs when a repository changes.
		/// </summary>
		private static NextDbTrigger[] TriggersData = 
		{
		};

		private int[] _rowDataLong2IntComns;

		/// <summary>
		/// On the first call, creates a one-element array holding 0 (ColumnId); later calls return
		/// that same array.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				_rowDataLong2IntComns = new int[1];
			}
			return _rowDataLong2IntComns;
		}
	}
}
