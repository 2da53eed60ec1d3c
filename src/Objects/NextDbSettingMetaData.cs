/*
 * Describes the Setting table: six columns in the order the index constants give, no links, no
 * triggers, and ID as the only column narrowed from long to int on read. Records reach it through
 * IDbRecordMetaData and IDbDataObjectMetaData.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Table layout corresponding to <see cref="NextDbSetting"/>
    /// </summary>
    public class NextDbSettingMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        /// <summary>
        /// Positions in the table's column list. ColumnValue refers to the StringValue column.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnValue = 2;
        public const int ColumnCreateDate = 3;
        public const int ColumnUpdateDate = 4;
        public const int ColumnUID = 5;
        #region Table definition

        /// <summary>
        /// The order of the entries here is what the constants above index. ID and UID disallow
        /// nulls.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            "Setting",
            "Settings",
            new DbColumn("ID", ColumnType.Int32, 0, IndexType.Unique, LoadType.EAGER) { AllowDBNull = false },
            new DbColumn("Name", ColumnType.String, 1001, IndexType.None, LoadType.EAGER),
            new DbColumn("StringValue", ColumnType.String, 1001, IndexType.None, LoadType.EAGER),
            new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Unique, LoadType.EAGER),
            new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.EAGER) { AllowDBNull = false }
        );

        public static DbTable Table
        {
            get { return TableData; }
        }
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }
        #endregion
        #region Link definition

        /// <summary>
        /// Empty link and trigger arrays, shared by all instances; PerformTriggers on such a record
        /// therefore runs nothing.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[]{};
        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return LinkData; }
        }
        #endregion
        #region Trigger definitions

        private static NextDbTrigger[] TriggersData = new NextDbTrigger[] { };
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return TriggersData; }
        }
        #endregion
        #region Compatibility

        int[] _rowDataLong2IntComns;
        public int[] Compatibility_GetLongToIntColumns()
        {
            // Cached per instance on the first call. It returns {0}, so an ID stored as 5L is read
            // as 5.
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new[] { ColumnId });
        }
        #endregion
    }
}
