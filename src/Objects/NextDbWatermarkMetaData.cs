/*
 * Defines the Watermark table schema: five columns with index constants, no triggers and one link
 * to media files. The ID column is the only one narrowed from long to int. Table, trigger and link
 * data are static and shared by every instance.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using DF.Utils;

    using DB;

    public class NextDbWatermarkMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is the zero-based position of its DbColumn in TableData, so these must
        /// stay in step with the column list.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int Options = 2;
        public const int SyncVersion = 3;
        public const int UID = 4;

        private static readonly NextDbTable TableData = new NextDbTable(
            "Watermark",
            "Watermark",
            new DbColumn("ID", ColumnType.Int64, 0, IndexType.Primary) {AllowDBNull = false},
            new DbColumn("Name", ColumnType.String, 0, IndexType.None) {AllowDBNull = false},
            new DbColumn("Options", ColumnType.String, 0, IndexType.None),
            new DbColumn("SyncVersion", ColumnType.Int64, 0, IndexType.None),
            new DbColumn("UID", ColumnType.String, 0, IndexType.None) {AllowDBNull = false});

        private static readonly NextDbTrigger[] TriggersData = new NextDbTrigger[0];
        private static DbLink[] _linkData;
        private int[] _rowDataLong2IntComns;

        public DbTable Table => TableData;

        /// <summary>
        /// Created on first access and cached in a static field, so all instances share the one
        /// array.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link => _linkData ?? (_linkData = new DbLink[]
                                               {
	                                               new DbLink(NextDbUtil.MediaFile, 13, LinkRemove.Delayed)
                                               });

        public NextDbTrigger[] Triggers => TriggersData;

        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
                _rowDataLong2IntComns = new int[1] { ColumnId };

            return _rowDataLong2IntComns;
        }
    }
}
