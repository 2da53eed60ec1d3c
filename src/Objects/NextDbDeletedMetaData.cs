/*
 * Describes the Deleted table for the data layer: four non-null columns named by NextDbDeleted's
 * title constants. It defines no links and no triggers, and returns no long-to-int column list.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbDeletedMetaData: IDbRecordMetaData, IDbDataObjectMetaData
    {
        #region Table Definition

        /// <summary>
        /// The column order here fixes positions 0 to 2, which NextDbDeleted names ColumnItemId,
        /// ColumnTableId and ColumnDeleteDate. SyncVersion sits at position 3 and has no index
        /// constant.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("Deleted", "Deleted", 
            new DbColumn[]
                {
                    new DbColumn(NextDbDeleted.ColumnTitleItemId, ColumnType.Int, 0, IndexType.Unique) {AllowDBNull = false},
                    new DbColumn(NextDbDeleted.ColumnTitleTableId, ColumnType.Int, 0, IndexType.Unique) {AllowDBNull = false},
                    new DbColumn(NextDbDeleted.ColumnTitleDeleteDate, ColumnType.DateTime, 0, IndexType.Unique) {AllowDBNull = false},
                    new DbColumn(NextDbDeleted.ColumnTitleSyncVersion, ColumnType.Int, 0, IndexType.Unique) {AllowDBNull = false},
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

        /// <summary>
        /// The link and trigger arrays are empty rather than null, so callers iterating them simply
        /// see none.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[0];

        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return LinkData; }
        }

        #endregion


        #region Triggers Definition

        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        #endregion


        #region IDbRecordMetaData members

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return TriggersData; }
        }

        public int[] Compatibility_GetLongToIntColumns()
        {
            // Returns null, unlike the other metadata classes here, which return a cached array of
            // column positions.
            return null;
        }

        #endregion
    }
}
