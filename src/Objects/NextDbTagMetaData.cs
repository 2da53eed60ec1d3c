/*
 * Describes the Tag table: ten columns matching the Column* constants, no triggers, and one link
 * to the TagLink table. The link array is built on the first read of Link rather than at type
 * initialisation, so NextDbUtil.TagLink is only fetched when a link is first asked for. Both the
 * static Link and the interface Link return that same array.
 */
using System;
using DbDataObject = VELBELIO.Data.DB.DbDataObject;
using DbException = VELBELIO.Data.DB.DbException;
using DataObject = VELBELIO.Data.DF.DataObjects.DataObject;
using DataObjectMetaData = VELBELIO.Data.DF.DataObjects.DataObjectMetaData;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.DfConv;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects.Base;

namespace VELBELIO.Data.NextDB.Objects
{
	/// <summary>
	/// Summary description for TagMetaData.
	/// </summary>
	public class NextDbTagMetaData : IDbRecordMetaData
    {
        #region Column id constants

        /// <summary>
        /// Each constant is the position of its column in TableData below.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnIsSystem = 2;
        public const int ColumnColor = 3;
        public const int ColumnEmphasize = 4;
        public const int ColumnTableId = 5;
        public const int ColumnCreateDate = 6;
        public const int ColumnUpdateDate = 7;
        public const int ColumnSyncVersion = 8;
        public const int ColumnUID = 9;

        #endregion

        #region NextDbTable

        /// <summary>
        /// Name is limited to 50 characters. ID, TableID and UpdateDate carry IndexType.Clustered.
        /// ID and UID must not be null.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            "Tag", "Tags", //Table name, table title 
            new[]
            {
                new DbColumn("ID", ColumnType.Integer, 0, IndexType.Clustered, LoadType.Full) {AllowDBNull = false},
                new DbColumn("Name", ColumnType.String, 50, IndexType.None, LoadType.Full),
                new DbColumn("IsSystem", ColumnType.Bool, 0, IndexType.None, LoadType.Full),
                new DbColumn("Color", ColumnType.Integer, 0, IndexType.None, LoadType.Full),
                new DbColumn("Emphasize", ColumnType.Bool, 0, IndexType.None, LoadType.Full),
                new DbColumn("TableID", ColumnType.Integer, 0, IndexType.Clustered, LoadType.Full),
                new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Full),
                new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Clustered, LoadType.Full),
                new DbColumn("SyncVersion", ColumnType.Integer, 0, IndexType.None, LoadType.Full),
                new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Full) {AllowDBNull = false}
            }
        );

        #endregion

        #region Links

        /// <summary>
        /// Left null until Link is first read; the getter fills it in.
        /// </summary>
        private static DbLink[] LinkData = null;
        public static DbLink[] Link
        {
            get
            {
                // Nothing synchronises this, so concurrent first reads may each build an array.
                // The last one stored is kept, and the entries are equal.
                if (LinkData == null)
                {
                    // Ties tags to TagLink rows through TagLink's TagID column (index 1).
                    // LinkRemove.Link is the removal mode handed to DbLink. NextDbUtil.TagLink is
                    // cast to IDbDataObjectMetaData, so it must implement that interface.
                    LinkData = new DbLink[] 
                    { 
                        new DbLink((IDbDataObjectMetaData)VELBELIO.Data.NextDB.NextDbUtil.TagLink, NextDbTagLinkMetaData.ColumnTagID, LinkRemove.Link) 
                    };
                }
                return LinkData;
            }
        }
        #endregion

        #region NextDbTriggers

        /// <summary>
        /// No triggers are set for this table; the empty array is returned as is.
        /// </summary>
        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];
        #endregion


        public static DbTable Table
        {
            get
            {
                return TableData;
            }
        }

        DbTable IDbDataObjectMetaData.Table
        {
            get
            {
                return TableData;
            }
        }
        /// <summary>
        /// Goes through the static Link property, so the interface path also gets the lazily built
        /// array.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link
        {
            get
            {
                return Link;
            }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get
            {
                return TriggersData;
            }
        }

        private int[] _rowDataLong2IntComns;
        /// <summary>
        /// Only ColumnId is listed here. The array is built on the first call and reused
        /// afterwards.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] { ColumnId };
            }
            return _rowDataLong2IntComns;
        }
    }
}
