/*
 * Defines the MasterSource table for the data layer: sixteen columns whose positions are named by
 * the index constants, two links from the Source and MediaLink tables, and no triggers. It also
 * supplies the columns the compatibility path converts from long to int. NextDbMasterSource relies
 * on these positions for its index-based Comments and TemplateData access. The table, link and
 * trigger arrays are static, while the compatibility list is cached per instance.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbMasterSourceMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        #region Table Definition

        /// <summary>
        /// Each constant is the position of its column in TableData. Inserting or reordering a
        /// column shifts them, and NextDbMasterSource reads Comments at 8 and TemplateData at 11.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnTitle = 1;
        public const int ColumnAuthor = 2;
        public const int ColumnPublisher = 3;
        public const int ColumnPublisherLocation = 4;
        public const int ColumnPublishDate = 5;
        public const int ColumnRepositoryId = 6;
        public const int ColumnCallNumber = 7;
        public const int ColumnComments = 8;
        public const int ColumnPID = 9;
        public const int ColumnSourceType = 10;
        public const int ColumnData = 11;
        public const int ColumnCreateDate = 12;
        public const int ColumnUpdateDate = 13;
        public const int ColumnSyncVersion = 14;
        public const int ColumnUID = 15;

        /// <summary>
        /// Comments and TemplateData are Text columns with no length; PID has length 250, and the
        /// other string columns 1001. ID, RepositoryID and UpdateDate are declared
        /// IndexType.Unique, and only ID and UID are declared non-null.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("MasterSource", "MasterSources", 
            new DbColumn[]
                {
                    new DbColumn(NextDbMasterSource.ColumnTitleID, ColumnType.Int, 0, IndexType.Unique) {AllowDBNull = false},
                    new DbColumn(NextDbMasterSource.ColumnTitleTitle, ColumnType.String, 1001),
                    new DbColumn(NextDbMasterSource.ColumnTitleAuthor, ColumnType.String, 1001),
                    new DbColumn(NextDbMasterSource.ColumnTitlePublisher, ColumnType.String, 1001),
                    new DbColumn(NextDbMasterSource.ColumnTitlePublisherLocation, ColumnType.String, 1001),
                    new DbColumn(NextDbMasterSource.ColumnTitlePublishDate, ColumnType.String, 1001),
                    new DbColumn(NextDbMasterSource.ColumnTitleRepositoryId, ColumnType.Int, 0, IndexType.Unique),
                    new DbColumn(NextDbMasterSource.ColumnTitleCallNumber, ColumnType.String, 1001),
                    new DbColumn(NextDbMasterSource.ColumnTitleComments, ColumnType.Text),
                    new DbColumn(NextDbMasterSource.ColumnTitlePID, ColumnType.String, 250),
                    new DbColumn(NextDbMasterSource.ColumnTitleSourceType, ColumnType.Int),
                    new DbColumn(NextDbMasterSource.ColumnTitleData, ColumnType.Text),
                    new DbColumn(NextDbMasterSource.ColumnTitleCreateDate, ColumnType.DateTime),
                    new DbColumn(NextDbMasterSource.ColumnTitleUpdateDate, ColumnType.DateTime, 0, IndexType.Unique),
                    new DbColumn(NextDbMasterSource.ColumnTitleSyncVersion, ColumnType.Int),
                    new DbColumn(NextDbMasterSource.ColumnTitleUID, ColumnType.String) {AllowDBNull = false},
                });

        public static DbTable Table
        {
            get { return TableData; }
        }

        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        #endregion


        #region Links Definition

        private static DbLink[] LinkData;

        public static DbLink[] Link
        {
            get
            {
                // Built on first access and then reused. Both links pass 1 as the column argument:
                // Source with LinkRemove.Nullify and MediaLink with LinkRemove.Cascade.
                if (LinkData == null)
                    LinkData = new DbLink[]
                                   {
                                       new DbLink(NextDbUtil.Source, 1,
                                                  LinkRemove.Nullify),
                                       new DbLink(NextDbUtil.MediaLink, 1,
                                                  LinkRemove.Cascade)
                                   };
                return LinkData;
            }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return Link; }
        }

        #endregion


        #region Triggers Definition

        /// <summary>
        /// An empty array, so the Triggers member reports no triggers without a null check.
        /// </summary>
        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        #endregion


        private int[] _rowDataLong2IntComns = null;

        public int[] Compatibility_GetLongToIntColumns()
        {
            // Filled once per instance with positions 0 and 6 (the ID and RepositoryID columns),
            // and the same array is returned afterwards.
            if (_rowDataLong2IntComns == null)
                _rowDataLong2IntComns = new int[] { ColumnId, ColumnRepositoryId };
            return _rowDataLong2IntComns;
        }


        #region IDbRecordMetaData members

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return TriggersData; }
        }

        #endregion
    }
}
