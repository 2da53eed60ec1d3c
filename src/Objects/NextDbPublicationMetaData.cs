/*
 * Describes the Publication table: twelve columns whose positions match the Column* index
 * constants, no links and no triggers. The static Table property and the
 * IDbDataObjectMetaData.Table property hand out the same NextDbTable instance. The Link and
 * Triggers properties return empty arrays rather than null.
 */
using System;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.DfConv;
using VELBELIO.Data.NextDB.Managers.ImportAdapter;
using VELBELIO.Data.NextDB.Objects.Base;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Summary description for NextDbPublicationMetaData
    /// </summary>
    public class NextDbPublicationMetaData : IDbRecordMetaData
    {
        #region Column id constants

        /// <summary>
        /// Each constant is the position of its column in the TableData array below. Publication
        /// properties that call GetData or SetData by index depend on these values.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnCategory = 1;
        public const int ColumnPubType = 2;
        public const int ColumnName = 3;
        public const int ColumnAttributes = 4;
        public const int ColumnContext = 5;
        public const int ColumnSize = 6;
        public const int ColumnXml = 7;
        public const int ColumnCreateDate = 8;
        /// <summary>
        /// Index 9 is the column named "ModifyDate", even though the constant says UpdateDate.
        /// </summary>
        public const int ColumnUpdateDate = 9;
        public const int ColumnSyncVersion = 10;
        public const int ColumnUID = 11;

        #endregion

        #region NextDbTable

        /// <summary>
        /// Xml is the only column marked LoadType.Lazy. Type is limited to 100 and Name to 1001
        /// characters. ID and UID must not be null. ID, Type and ModifyDate carry
        /// IndexType.Clustered.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            "Publication", "Publications", //Table name, table title 
            new[] 
            { 
                new DbColumn("ID", ColumnType.Integer, 0, IndexType.Clustered, LoadType.Full) {AllowDBNull = false},
                new DbColumn("Category", ColumnType.Integer, 0, IndexType.None, LoadType.Full),
                new DbColumn("Type", ColumnType.String, 100, IndexType.Clustered, LoadType.Full),
                new DbColumn("Name", ColumnType.String, 1001, IndexType.None, LoadType.Full),
                new DbColumn("Attributes", ColumnType.Integer, 0, IndexType.None, LoadType.Full),
                new DbColumn("Context", ColumnType.Integer, 0, IndexType.None, LoadType.Full),
                new DbColumn("Size", ColumnType.Integer, 0, IndexType.None, LoadType.Full),
                new DbColumn("Xml", ColumnType.Memo, 0, IndexType.None, LoadType.Lazy),
                new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Full),
                new DbColumn("ModifyDate", ColumnType.DateTime, 0, IndexType.Clustered, LoadType.Full),
                new DbColumn("SyncVersion", ColumnType.Integer, 0, IndexType.None, LoadType.Full),
                new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Full) {AllowDBNull = false}
            }
        );

        #endregion

        #region Links

        /// <summary>
        /// Empty rather than null, so code reading Link can walk it without a null check.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[0];
        #endregion

        #region NextDbTriggers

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

        DbLink[] IDbDataObjectMetaData.Link
        {
            get
            {
                return LinkData;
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
        /// Returns the column indexes for this compatibility step, here only ColumnId. The array is
        /// built on the first call and that same instance is returned on every later call of this
        /// metadata object.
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
