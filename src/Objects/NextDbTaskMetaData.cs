/*
 * Describes the Task table: thirteen columns, one cascade link to tag links, no triggers, and ID
 * and LinkID narrowed from long to int on read. The link array is built on first access and then
 * reused.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbTaskMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        /// <summary>
        /// Index 3, the Category column, has no constant, so the constants after LinkTableID start
        /// at 4.
        /// </summary>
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
        public const int ColumnSyncVersion = 11;
        public const int ColumnUID = 12;
        #region Table definition

        /// <summary>
        /// The order of the entries defines the indexes the constants above refer to. ID and UID
        /// disallow nulls.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            "Task",
            "Tasks",
            new DbColumn("ID", ColumnType.Int32, 0, IndexType.Unique, LoadType.EAGER) { AllowDBNull = false },
            new DbColumn("LinkID", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("LinkTableID", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("Category", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("TaskPriority", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("CreateDate", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("DueDate", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("Complete", ColumnType.Boolean, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("SystemTask", ColumnType.Boolean, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("TaskText", ColumnType.String, 1001, IndexType.None, LoadType.EAGER),
            new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Unique, LoadType.EAGER),
            new DbColumn("SyncVersion", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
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
        /// Null until the Link getter first runs. Because the field is static, every instance
        /// shares one array.
        /// </summary>
        private static DbLink[] LinkData;
        DbLink[] IDbDataObjectMetaData.Link
        {
            get
            {
                if (LinkData == null)
                {
                    // A single link to TagLink on its LinkID column, with LinkRemove.Cascade as
                    // its removal rule.
                    LinkData = new DbLink[] { 
                        new DbLink(NextDbUtil.TagLink, NextDbTagLinkMetaData.ColumnLinkID, LinkRemove.Cascade)
                    };
                }
                return LinkData;
            }
        }
        #endregion
        #region Trigger definitions

        /// <summary>
        /// The trigger list is empty, so PerformTriggers on a task runs nothing.
        /// </summary>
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
            // Cached per instance; for example, a row holding 12L in LinkID returns 12 through
            // Data.
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new[] { ColumnId, ColumnLinkID });
        }
        #endregion
    }
}
