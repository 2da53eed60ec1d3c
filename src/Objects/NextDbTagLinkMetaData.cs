/*
 * Describes the TagLink table, whose rows join a tag (TagID) to a linked row identified by LinkID
 * and LinkTableID. It has eight columns whose positions match the Column* constants, and no links
 * or triggers of its own. NextDbTagMetaData points its own link at ColumnTagID here, which ties
 * tags to these rows.
 */
using System;
using ServicesContracts = VELBELIO.Services.Contracts;
using TaldaTor.Shared;
using Optr = TaldaTor.Shared.Optr;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Interfaces.Person;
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
	/// Summary description for TagLinkMetaData.
	/// </summary>
	public class NextDbTagLinkMetaData : IDbRecordMetaData
	{
		#region Column id constants

		/// <summary>
		/// Each constant is the position of its column in TableData. ColumnTagID is used by
		/// NextDbTagMetaData.Link.
		/// </summary>
		public const int ColumnId = 0;
		public const int ColumnTagID = 1;
		public const int ColumnLinkID = 2;
		public const int ColumnLinkTableID = 3;
		public const int ColumnCreateDate = 4;
		public const int ColumnUpdateDate = 5;
		public const int ColumnSyncVersion = 6;
		public const int ColumnUID = 7;

		#endregion

		#region NextDbTable

		/// <summary>
		/// ID, TagID, LinkID and UpdateDate carry IndexType.Clustered. LinkTableID has no index. ID
		/// and UID must not be null.
		/// </summary>
		private static NextDbTable TableData = new NextDbTable
		(
			"TagLink", "TagLinks", //Table name, table title 
			new[]
			{ 
			    new DbColumn("ID", ColumnType.Integer, 0, IndexType.Clustered, LoadType.Full) {AllowDBNull = false}, 
			    new DbColumn("TagID", ColumnType.Integer, 0, IndexType.Clustered, LoadType.Full), 
			    new DbColumn("LinkID", ColumnType.Integer, 0, IndexType.Clustered, LoadType.Full), 
			    new DbColumn("LinkTableID", ColumnType.Integer, 0, IndexType.None, LoadType.Full), 
			    new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Full), 
			    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Clustered, LoadType.Full), 
			    new DbColumn("SyncVersion", ColumnType.Integer, 0, IndexType.None, LoadType.Full), 
			    new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Full) {AllowDBNull = false}
			}
		);

		#endregion

		#region Links

		/// <summary>
		/// Empty rather than null, so callers can iterate it without a check.
		/// </summary>
		private static DbLink[] LinkData = new DbLink[0];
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

        /// <summary>
        /// Returns the same NextDbTable as the static Table property.
        /// </summary>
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
        /// Lists three columns, ID, TagID and LinkID. The array is built on the first call and the
        /// same instance is returned afterwards.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] { ColumnId, ColumnTagID, ColumnLinkID };
            }
            return _rowDataLong2IntComns;
        }
    }
}
