/*
 * Describes the task table: twelve columns, one cascading link and no triggers. The column
 * constants skip position 3, the Category column, which has no constant; the others must match the
 * order of the DbColumn array. CreateDate and DueDate are declared as Int columns here, while
 * UpdateDate is DateTime. ID and LinkID are narrowed from long to int when a record's Data array
 * is read, while LinkTableID is not.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DB.Schema;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Services.Contracts;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbTaskMetaData : IDbRecordMetaData
    {
        public const int ColumnId = 0;
        public const int ColumnLinkID = 1;
        public const int ColumnLinkTableID = 2;
        public const int ColumnTaskPriority = 4;
        public const int ColumnCreateDate = 5;
        public const int ColumnDueDate = 6;
        public const int ColumnComplete = 7;
        public const int ColumnSystemTask = 8;
        public const int ColumnTaskText = 9;
        public const int ColumnUpdateDate = 10;
        public const int ColumnUID = 11;
        /// <summary>
        /// Complete and SystemTask are Bool columns and TaskText is limited to 1001; ID and UID
        /// reject DB nulls.
        /// </summary>
        private static NextDbTable TableData =
            new NextDbTable(
                "Task", "Tasks",
                new[]
				{
					new DbColumn("ID", ColumnType.Int, 0, IndexType.PrimaryIndex) {AllowDBNull = false}, // 0
					new DbColumn("LinkID", ColumnType.Int, 0, IndexType.Index), // 1
					new DbColumn("LinkTableID", ColumnType.Int, 0, IndexType.Index), // 2
					new DbColumn("Category", ColumnType.Int, 0, IndexType.Index), // 3
					new DbColumn("TaskPriority", ColumnType.Int, 0, IndexType.Index), // 4
					new DbColumn("CreateDate", ColumnType.Int, 0, IndexType.Index), // 5
					new DbColumn("DueDate", ColumnType.Int, 0, IndexType.Index), // 6
					new DbColumn("Complete", ColumnType.Bool, 0, IndexType.Index), // 7
					new DbColumn("SystemTask", ColumnType.Bool, 0, IndexType.Index), // 8
					new DbColumn("TaskText", ColumnType.StringLimited, 1001), // 9
					new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.PrimaryIndex), // 10
					new DbColumn("UID", ColumnType.StringLimited) {AllowDBNull = false} // 11
				});

        public static DbTable Table {
            get { return TableData; }
        }
        DbTable IDbDataObjectMetaData.Table {
            get { return TableData; }
        }

        /// <summary>
        /// Built on first read of the explicit Link property and reused afterwards.
        /// </summary>
        static DbLink[] LinkData;
        DbLink[] IDbDataObjectMetaData.Link {
            get {
                if (LinkData == null) {
                    // A single link to NextDbUtil.TagLink that cascades on removal, where the
                    // place links use SetNull.
                    LinkData =
                        new[] {
                            new DbLink(NextDbUtil.TagLink, 2, LinkRemove.Cascade)
                        };
                }
                return LinkData;
            } 
        }

        /// <summary>
        /// Shared empty list, so PerformTriggers on a task record finds nothing to run.
        /// </summary>
        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        NextDbTrigger[] IDbRecordMetaData.Triggers {
            get { return TriggersData; }
        }

        int[] _rowDataLong2IntComns;

        /// <summary>
        /// Lists positions 0 and 1 for PrepareDataBeforeGet, so a LinkID stored as long 7 appears
        /// as int 7 in Data.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns() {
            if (_rowDataLong2IntComns == null) {
                _rowDataLong2IntComns = new[] { ColumnId, ColumnLinkID };  // column 0 is a long returned from SQLite and only works as an int the old way. All others are handled the same.
            }
            return _rowDataLong2IntComns;
        }
    }
}
