/*
 * Describes the master-source table to the data layer: its column layout, links to other tables,
 * triggers and columns that need long-to-int conversion. NextDbMasterSource reads by these indexes
 * and by the same column names, so both must stay in step with the column array. The table and
 * trigger arrays are built once per type; the link array is built on first read.
 */
using System;

using VELBELIO.Data.DB;


namespace VELBELIO.Data.NextDB.Objects {

	public class NextDbMasterSourceMetaData : IDbRecordMetaData {

		/// <summary>
		/// Each index is the position of its column in the array below, from ID at 0 to UID at 14;
		/// reordering columns without changing these breaks every indexed read.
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
		public const int ColumnUID = 14;

		/// <summary>
		/// Text columns are capped at 1001, and PID at 250; ID, RepositoryID and UpdateDate are
		/// indexed, and only ID and UID disallow nulls.
		/// </summary>
		private static NextDbTable TableData = new NextDbTable("MasterSource", "MasterSources", new DbColumn[] {
		    new DbColumn("ID", ColumnType.Integer, 0, IndexType.Index, LoadType.Load) { AllowDBNull = false },
		    new DbColumn("Title", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("Author", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("PublisherName", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("PublisherLocation", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("PublishDate", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("RepositoryID", ColumnType.Integer, 0, IndexType.Index, LoadType.Load),
		    new DbColumn("CallNumber", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("Comments", ColumnType.TextUnlimited, 0, IndexType.None, LoadType.Load),
		    new DbColumn("PID", ColumnType.String, 250, IndexType.None, LoadType.Load),
		    new DbColumn("SourceType", ColumnType.Integer, 0, IndexType.None, LoadType.Load),
		    new DbColumn("TemplateData", ColumnType.TextUnlimited, 0, IndexType.None, LoadType.Load),
		    new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Load),
		    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Index, LoadType.Load),
		    new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Load) { AllowDBNull = false }
		});

		/// <summary>
		/// Empty: no trigger runs for master-source changes.
		/// </summary>
		private static NextDbTrigger[] TriggersData = new NextDbTrigger[] {
		};

		private static DbLink[] LinkData;

		/// <summary>
		/// Built on first access and then shared. Removing a master source unrelates its Source
		/// rows but deletes its MediaLink rows.
		/// </summary>
		public static DbLink[] Link {
			get {
				if (LinkData == null) {
					LinkData = new DbLink[] {
						new DbLink(NextDbUtil.Source, 1, LinkRemove.Unrelate),
						new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.DeleteChild)
					};
				}
				return LinkData;
			}
		}

		public static DbTable Table {
			get { return TableData; }
		}

		DbTable IDbDataObjectMetaData.Table {
			get { return TableData; }
		}

		DbLink[] IDbDataObjectMetaData.Link {
			get { return Link; }
		}

		NextDbTrigger[] IDbRecordMetaData.Triggers {
			get { return TriggersData; }
		}

		private int[] _rowDataLong2IntComns;

		/// <summary>
		/// Lists ID and RepositoryID as columns to convert from long to int; the array is created
		/// once for each metadata instance.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns() {
			if (_rowDataLong2IntComns == null) {
				_rowDataLong2IntComns = new int[] {ColumnId, ColumnRepositoryId};
			}
			return _rowDataLong2IntComns;
		}
	}
}
