/*
 * Describes the web link table: eight columns, with no links and no triggers, each supplied
 * through lazily created empty arrays. The column constants 0 to 7 follow the DbColumn array
 * order, which the base record relies on when it maps positions to keys. ID and LinkID are the
 * columns narrowed from long to int when a record's Data array is read.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbWebLinkMetaData : IDbRecordMetaData
    {
        public const int ColumnId = 0;
        public const int ColumnLinkID = 1;
        public const int ColumnLinkTableID = 2;
        public const int ColumnTitle = 3;
        public const int ColumnUrl = 4;
        public const int ColumnCreateDate = 5;
        public const int ColumnUpdateDate = 6;
        public const int ColumnUID = 7;
        /// <summary>
        /// Title is limited to 255 and Url to 1001; ID and UID reject DB nulls.
        /// </summary>
        private static NextDbTable TableData =
            new NextDbTable(
                "WebLink", "WebLinks",
                new[]
				{
					new DbColumn("ID", ColumnType.Int, 0, IndexType.PrimaryIndex) {AllowDBNull = false}, // 0
					new DbColumn("LinkID", ColumnType.Int, 0, IndexType.Index), // 1
					new DbColumn("LinkTableID", ColumnType.Int, 0, IndexType.Index), // 2
					new DbColumn("Title", ColumnType.StringLimited, 255), // 3
					new DbColumn("Url", ColumnType.StringLimited, 1001), // 4
					new DbColumn("CreateDate", ColumnType.DateTime), // 5
					new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.PrimaryIndex), // 6
					new DbColumn("UID", ColumnType.StringLimited) {AllowDBNull = false} // 7
				});

        /// <summary>
        /// Created empty on first read of Link, so callers get a zero-length array rather than
        /// null.
        /// </summary>
        private static DbLink[] LinkData;
        public static DbLink[] Link {
            get {
                if (LinkData == null) {
                    LinkData = new DbLink[0];
                }
                return LinkData;
            }

        }

        private static NextDbTrigger[] _triggers = null;
        /// <summary>
        /// Private, so only the explicit interface property exposes it; PerformTriggers on a web
        /// link record finds nothing to run.
        /// </summary>
        private static NextDbTrigger[] Triggers {
            get {
                if (_triggers == null) {
                    _triggers = new NextDbTrigger[0];
                }
                return _triggers;
            }
        }

        public static DbTable Table
        {
            get { return TableData; }
        }
        DbTable IDbDataObjectMetaData.Table {
            get { return TableData; }
        }

        DbLink[] IDbDataObjectMetaData.Link {
            get { return Link; }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers {
            get { return Triggers; }
        }

        int[] _rowDataLong2IntComns;

        /// <summary>
        /// The same narrowing list as tasks: positions 0 and 1.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns() {
            if (_rowDataLong2IntComns == null) {
                _rowDataLong2IntComns = new[] { ColumnId, ColumnLinkID};  // column 0 is a long returned from SQLite and only works as an int the old way. All others are handled the same.
            }
            return _rowDataLong2IntComns;
        }
    }
}
