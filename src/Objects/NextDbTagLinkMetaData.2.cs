/*
 * Describes the TagLink table, stored as TagLinks, with ID, TagID, LinkID, LinkTableID, the two
 * dates and UID, plus no links or triggers of its own. All definitions are static and shared by
 * every instance.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbTagLinkMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is a position in TableData. NextDbTagMetaData builds its link on
        /// ColumnTagID, so moving the TagID column means updating this constant as well.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnTagID = 1;
        public const int ColumnLinkID = 2;
        public const int ColumnLinkTableID = 3;
        public const int ColumnCreateDate = 4;
        public const int ColumnUpdateDate = 5;
        public const int ColumnUID = 6;

        private static NextDbTable TableData = new NextDbTable("TagLink",
            "TagLinks", new[] {
                    new DbColumn("ID", ColumnType.Int64, 0, IndexType.Primary) { AllowDBNull = false},
                    new DbColumn("TagID", ColumnType.Int64, 0, IndexType.NonUnique),
                    new DbColumn("LinkID", ColumnType.Int64, 0, IndexType.NonUnique),
                    new DbColumn("LinkTableID", ColumnType.Int64),
                    new DbColumn("CreateDate", ColumnType.DateTime),
                    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.NonUnique),
                    new DbColumn("UID", ColumnType.String) { AllowDBNull = false},
                }
            );

        /// <summary>
        /// DB Data Table Definition (flat).
        /// </summary>
        public static DbTable Table => TableData;

        DbTable IDbDataObjectMetaData.Table => TableData;

        DbLink[] IDbDataObjectMetaData.Link => LinkData;

        private static DbLink[] LinkData = new DbLink[] { };

        private static NextDbTrigger[] TriggersData = new NextDbTrigger[] { };

        NextDbTrigger[] IDbRecordMetaData.Triggers { get { return TriggersData; } }

        int[] _rowDataLong2IntComns;
        public int[] Compatibility_GetLongToIntColumns()
        {
            // The array is built on the first call and cached per instance. It lists ID, TagID and
            // LinkID (indices 0, 1 and 2) for long-to-int conversion.
            if(_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] {
                    ColumnId, ColumnTagID, ColumnLinkID
                };
            }
            return _rowDataLong2IntComns;
        }
    }
}
