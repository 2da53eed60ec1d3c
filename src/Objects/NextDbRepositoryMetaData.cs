/*
 * Describes the Repository table: column positions, column definitions, a single link to the
 * MasterSource data object, and an empty trigger list. Link is built on first access and cached in
 * a static field, while TableData and TriggersData are created during type initialization. The
 * interface members forward to these statics, so all instances share one schema.
 */
using System;

using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbRepositoryMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Positions in TableData's column array, which must stay in step with the DbColumn order
        /// below; for example, ColumnEmail = 5 is the sixth entry, "Email".
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnContact = 2;
        public const int ColumnAddress = 3;
        public const int ColumnPhone = 4;
        public const int ColumnEmail = 5;
        public const int ColumnCreateDate = 6;
        public const int ColumnUpdateDate = 7;
        public const int ColumnSyncVersion = 8;
        public const int ColumnUID = 9;

        public static DbLink[] Link
        {
            get 
            {
                // Built on the first read and reused afterwards.
                if (LinkData == null)
                {
                    // The only link is to the MasterSource data object, with LinkRemove.Restrict.
                    LinkData = new DbLink[1]
                    {
                        new DbLink(NextDbUtil.MasterSource, 6, LinkRemove.Restrict)
                    };
                }
                return LinkData;
            }
        }

        static DbLink[] LinkData;

        #region IDbRecordMetaData Members

        public static DbTable Table
        {
            get { return TableData; }
        }

        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return Link; }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return TriggersData; }
        }

        /// <summary>
        /// Ten columns in the order of the constants above. ID and UID are declared non-nullable,
        /// and ID and UpdateDate are indexed.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            "Repository",
            "Repositories",
            new DbColumn[]
			{
                new DbColumn("ID", ColumnType.IntType, 0, IndexType.Index, LoadType.Default) { AllowDBNull = false },

				new DbColumn("Name", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("Contact", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("Address", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("Phone", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("Email", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),

                new DbColumn("CreateDate", ColumnType.DateTimeType, 0, IndexType.None, LoadType.Default),
                new DbColumn("UpdateDate", ColumnType.DateTimeType, 0, IndexType.Index, LoadType.Default),
				new DbColumn("SyncVersion", ColumnType.IntType, 0, IndexType.None, LoadType.Default),

				new DbColumn("UID", ColumnType.TextType, 0, IndexType.None, LoadType.Default) { AllowDBNull = false }
			}
        );

        /// <summary>
        /// An empty array rather than null, so callers that loop over the triggers simply find
        /// none.
        /// </summary>
        private static NextDbTrigger[] TriggersData = new NextDbTrigger[] { };
        #endregion

        #region IDbRecordMetaData Members


        private int[] _rowDataLong2IntComns;
        /// <summary>
        /// Builds a one-element array on the first call and caches it per instance; every later
        /// call returns that same array.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[1];
            }
            return _rowDataLong2IntComns;
        }

        #endregion
    }
}
