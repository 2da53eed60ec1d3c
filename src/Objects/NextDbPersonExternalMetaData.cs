/*
 * Describes the PersonExternal table: column position constants, a static table definition, an
 * empty link array, an empty trigger array, and the columns narrowed from long to int. Static
 * members serve direct callers. Explicit interface implementations hand the same static objects to
 * code that works through IDbRecordMetaData or IDbDataObjectMetaData.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbPersonExternalMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// These positions mirror the column order in TableData, from ID at 0 to UID at 8, so both
        /// must change together.
        /// </summary>
        public const int ColumnID = 0;
        public const int ColumnPersonID = 1;
        public const int ColumnProviderID = 2;
        public const int ColumnExternalID = 3;
        public const int ColumnStatus = 4;
        public const int ColumnCreateDate = 5;
        public const int ColumnUpdateDate = 6;
        public const int ColumnSyncVersion = 7;
        public const int ColumnUID = 8;

        #region Table
        /// <summary>
        /// The two names are NextDbTable's first two arguments. ID is unique and non-null,
        /// ExternalID and Status carry sizes of 100 and 50, UpdateDate is indexed, and UID must not
        /// be null. UpdateDate is the title NextDbPersonExternal reads through its base class.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("PersonExternal", "ExternalPeople",
            new[]
            {
                new DbColumn("ID", ColumnType.Int, 0, IndexType.Unique) { AllowDBNull = false },
                new DbColumn("PersonID", ColumnType.Int),   
                new DbColumn("ProviderID", ColumnType.Int),
                new DbColumn("ExternalID", ColumnType.String, 100),
                new DbColumn("Status", ColumnType.String, 50),
                new DbColumn("CreateDate", ColumnType.DateTime),                 
                new DbColumn("UpdateDate", ColumnType.DateTime) { IndexType = IndexType.GreateIndex },
                new DbColumn("SyncVersion", ColumnType.Int),
                new DbColumn("UID", ColumnType.String) { AllowDBNull = false }
            });
        public static DbTable Table
        {
            get { return TableData; }
        }
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }
        #endregion Table

        #region Link

        /// <summary>
        /// Empty: this table declares no links.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[]
        {
        };

        public static DbLink[] Link
        {
            get { return LinkData; }
        }
        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return LinkData; }
        }

        #endregion Link

        #region Triggers
        private static NextDbTrigger[] _triggers;
        private static NextDbTrigger[] Triggers
        {
            // On first read an empty array is created, and later reads reuse it.
            get { return _triggers ?? (_triggers = new NextDbTrigger[0]);}
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers;}
        }
        #endregion Triggers

        #region Compatibility

        /// <summary>
        /// The array is built on the first call and the same array is returned afterwards. It holds
        /// the positions ColumnID (0) and ColumnPersonID (1).
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] {ColumnID, ColumnPersonID};
            }
            return _rowDataLong2IntComns;
        }

        private int[] _rowDataLong2IntComns;

        #endregion Compatibility
    }
}
