/*
 * Describes the schema for the WebLink table (plural WebLinks) as nine columns, with integer
 * constants giving each column's position in that column array. Static properties and explicit
 * interface members expose the same shared table, link and trigger data. Links and triggers are
 * empty arrays created lazily. A per-instance array lists columns that need long-to-int
 * compatibility handling.
 */
using System;

using TaldaTor.Shared;
using VELBELIO.Shared.Localization;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
	public class NextDbWebLinkMetaData : IDbRecordMetaData, IDbDataObjectMetaData
	{
		/// <summary>
		/// Each constant must match its column's index in TableData, so reordering the array
		/// requires updating these values.
		/// </summary>
		public const int ColumnId = 0;
		public const int ColumnLinkID = 1;
		public const int ColumnLinkTableID = 2;
		public const int ColumnTitle = 3;
		public const int ColumnUrl = 4;
		public const int ColumnCreateDate = 5;
		public const int ColumnUpdateDate = 6;
		public const int ColumnSyncVersion = 7;
		public const int ColumnUID = 8;

		private static NextDbTable TableData = new NextDbTable(
			"WebLink",
			"WebLinks",
			new DbColumn[]{
				new DbColumn("ID", ColumnType.Long, 0, IndexType.Normal, LoadType.Eager) { AllowDBNull = false},
				new DbColumn("LinkID", ColumnType.Long),
				new DbColumn("LinkTableID", ColumnType.Long),
				new DbColumn("Title", ColumnType.String, 255),
				new DbColumn("Url", ColumnType.String, 1001),
				new DbColumn("CreateDate", ColumnType.DateTime),
				new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Normal),
				new DbColumn("SyncVersion", ColumnType.Long),
				new DbColumn("UID", ColumnType.String) { AllowDBNull = false }});
		
		private static DbLink[] LinkData;
		private static NextDbTrigger[] _triggers;
		private int[] _rowDataLong2IntComns;

		public static DbTable Table
		{
			get { return TableData; }
		}

		public static DbLink[] Link
		{
			get
			{
				// Created on first access, so later calls return the same empty array instance.
				if (LinkData == null)
				{
					LinkData = new DbLink[0];
				}
				return LinkData;
			}
		}

		DbTable IDbDataObjectMetaData.Table
		{
			get { return TableData; }
		}

		DbLink[] IDbDataObjectMetaData.Link
		{
			get { return Link; }
		}

		private static NextDbTrigger[] Triggers
        {
			get
            {
				if (_triggers == null)
                {
					_triggers = new NextDbTrigger[0];
                }

				return _triggers;
            }
        }

		NextDbTrigger[] IDbRecordMetaData.Triggers
		{
			get { return Triggers; }
		}

		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				// Marks positions 0 and 1, which are the ColumnId and ColumnLinkID columns.
				_rowDataLong2IntComns = new int[] { 0, 1 };
			}

			return _rowDataLong2IntComns;
		}
	}
}
