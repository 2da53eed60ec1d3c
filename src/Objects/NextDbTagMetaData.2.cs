/*
 * Describes the Tag table, stored as Tags, with nine columns addressed by index constants and no
 * triggers. Its one link is to NextDbUtil.TagLink on NextDbTagLinkMetaData.ColumnTagID. That link
 * is built on the first read of Link and shared by the static member and the explicit interface
 * member.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;

using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbTagMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is the column's position in TableData and is used by NextDbTag's GetData
        /// and SetData calls.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnIsSystem = 2;
        public const int ColumnColor = 3;
        public const int ColumnEmphasize = 4;
        public const int ColumnTableId = 5;
        public const int ColumnCreateDate = 6;
        public const int ColumnUpdateDate = 7;
        public const int ColumnUID = 8;

        private static NextDbTable TableData = new NextDbTable("Tag",
            "Tags", new[] {
                    new DbColumn("ID", ColumnType.Int64, 0, IndexType.Primary) { AllowDBNull = false},
                    new DbColumn("Name", ColumnType.String, 50),
                    new DbColumn("IsSystem", ColumnType.Boolean),
                    new DbColumn("Color", ColumnType.Int64),
                    new DbColumn("Emphasize", ColumnType.Boolean),
                    new DbColumn("TableID", ColumnType.Int64, 0, IndexType.NonUnique),
                    new DbColumn("CreateDate", ColumnType.DateTime),
                    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.NonUnique),
                    new DbColumn("UID", ColumnType.String) { AllowDBNull = false},
                }
            );

        static DbLink[] LinkData;

        private static NextDbTrigger[] TriggersData = new NextDbTrigger[] { };

        NextDbTrigger[] IDbRecordMetaData.Triggers { get { return TriggersData; } }


        /// <summary>
        /// DB Data Table Definition (non-flat).
        /// </summary>
        public static DbLink[] Link
        {
            // LinkData starts null and is filled on the first read through either the static Link
            // or IDbDataObjectMetaData.Link; after that, the same array is returned.
            get
            {
                if(LinkData == null)
                    LinkData = new DbLink[] { new DbLink(NextDbUtil.TagLink,
                        NextDbTagLinkMetaData.ColumnTagID, LinkRemove.Reference) };
                return LinkData;
            }
        }

        /// <summary>
        /// DB Data Table Definition (flat).
        /// </summary>
        public static DbTable Table => TableData;

        DbTable IDbDataObjectMetaData.Table => TableData;

        DbLink[] IDbDataObjectMetaData.Link => Link;

        int[] _rowDataLong2IntComns;

        public int[] Compatibility_GetLongToIntColumns()
        {
            if(_rowDataLong2IntComns == null)
            {
                // The array is cached per instance, and only ColumnId (index 0) is listed for
                // long-to-int conversion.
                _rowDataLong2IntComns = new int[] { ColumnId
                };
            }
            return _rowDataLong2IntComns;
        }
    }
}
