/*
 * Defines the HistoryList table for the data layer: eight columns in a fixed order, one cascading
 * link to the Note table on the ObjectID column, and no triggers. It also supplies the columns the
 * compatibility path converts from long to int. The table and link arrays are static and shared by
 * all instances, while the compatibility list is cached per instance.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbHistoryListMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        #region Table Definition

        /// <summary>
        /// Each constant is the position of its column in TableData below, from 0 for ID to 7 for
        /// UID. Reordering the columns shifts them.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnObjectID = 1;
        public const int ColumnActionTitle = 2;
        public const int ColumnActionDescription = 3;
        public const int ColumnHistoryDate = 4;
        public const int ColumnObjectType = 5;
        public const int ColumnUpdateDate = 6;
        public const int ColumnUID = 7;

        /// <summary>
        /// The string columns have length 1001, and UID is the only column besides ID declared
        /// non-null. UpdateDate shares IndexType.Unique with ID.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("HistoryList", "HistoryLists", 
            new DbColumn[]
                {
                    new DbColumn(NextDbHistoryList.ColumnTitleID, ColumnType.Int, 0, IndexType.Unique) {AllowDBNull = false},
                    new DbColumn(NextDbHistoryList.ColumnTitleObjectID, ColumnType.Int),
                    new DbColumn(NextDbHistoryList.ColumnTitleActionTitle, ColumnType.String, 1001),
                    new DbColumn(NextDbHistoryList.ColumnTitleActionDescription, ColumnType.String, 1001),
                    new DbColumn(NextDbHistoryList.ColumnTitleHistoryDate, ColumnType.DateTime),
                    new DbColumn(NextDbHistoryList.ColumnTitleObjectType, ColumnType.Int),
                    new DbColumn(NextDbHistoryList.ColumnTitleUpdateDate, ColumnType.DateTime, 0, IndexType.Unique),
                    new DbColumn(NextDbHistoryList.ColumnTitleUID, ColumnType.String) {AllowDBNull = false},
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
                // Built on first access and then reused. The link ties position 1,
                // NextDbHistoryList.ColumnObjectID, to NextDbUtil.Note with LinkRemove.Cascade.
                if (LinkData == null)
                    LinkData = new DbLink[]
                                   {
                                       new DbLink(NextDbUtil.Note, NextDbHistoryList.ColumnObjectID,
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

        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        #endregion


        private int[] _rowDataLong2IntComns = null;

        public int[] Compatibility_GetLongToIntColumns()
        {
            // Filled once per metadata instance with positions 0 and 1 (the ID and ObjectID
            // columns), and the same array is returned on every later call.
            if (_rowDataLong2IntComns == null)
                _rowDataLong2IntComns = new int[] { NextDbHistoryList.ColumnId, NextDbHistoryList.ColumnObjectID};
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
