/*
 * Describes the MediaFileOriginal table for the record layer: four columns with index constants,
 * no triggers and no links. The table, trigger and link data sit in static fields shared by every
 * instance, while the list of columns narrowed from long to int is cached per instance.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using DF.Utils;

    using DB;

    public class NextDbMediaFileOriginalMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is the zero-based position of its DbColumn in TableData, so adding or
        /// reordering columns means renumbering these as well.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnMediaFileId = 1;
        public const int ColumnFileHash = 2;
        public const int ColumnUid = 3;
        private static readonly NextDbTable TableData = new NextDbTable(
            "MediaFileOriginal",
            "MediaFileOriginal",
            new DbColumn("ID", ColumnType.Int64, 0, IndexType.Primary) {AllowDBNull = false},
            new DbColumn("MediaFileID", ColumnType.Int64, 0, IndexType.None) {AllowDBNull = false},
            new DbColumn("FileHash", ColumnType.String, 1001, IndexType.None) {AllowDBNull = true},
            new DbColumn("UID", ColumnType.String, 0, IndexType.None) {AllowDBNull = true});

        private static readonly NextDbTrigger[] TriggersData = new NextDbTrigger[0];
        private static DbLink[] _linkData;
        private int[] _rowDataLong2IntComns;

        public DbTable Table => TableData;

        DbLink[] IDbDataObjectMetaData.Link => _linkData ?? (_linkData = new DbLink[0]);

        public NextDbTrigger[] Triggers => TriggersData;

        public int[] Compatibility_GetLongToIntColumns()
        {
            // A fresh int[1] holds 0, which equals ColumnId, so the ID column is the only one
            // listed.
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new int[1]) /* remark: set to id column*/;
        }
    }
}
