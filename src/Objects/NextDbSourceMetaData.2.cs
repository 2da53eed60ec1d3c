/*
 * Describes the Source table: column index constants, the schema, links to notes, tasks, media
 * links and source links, and one update trigger aimed at source links. The static schema, link
 * and trigger arrays are shared by all instances. Link and Triggers create their arrays on first
 * read and then reuse them, while the long-to-int column list is cached per instance. Both the
 * trigger and the SourceLink link use NextDbSourceLinkMetaData.ColumnSourceID, which ties the two
 * metadata classes together.
 */
using System;
using VELBELIO.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Objects
{
	public class NextDbSourceMetaData : IDbRecordMetaData
	{
		#region Public Fields

		/// <summary>
		/// These are indexes into the TableData array. ColumnExternalID (8) addresses the column
		/// declared as "PID", so the constant name and the column name differ.
		/// </summary>
		public const int ColumnId = 0;
		public const int ColumnMasterSourceID = 1;
		public const int ColumnPageNumber = 2;
		public const int ColumnComment = 3;
		public const int ColumnIncludeComment = 4;
		public const int ColumnFootnote = 5;
		public const int ColumnAbbreviated = 6;
		public const int ColumnMediaLinkedCounts = 7;
		public const int ColumnExternalID = 8;
		public const int ColumnCreateDate = 9;
		public const int ColumnUpdateDate = 10;
		public const int ColumnUID = 11;

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Returns ColumnId and ColumnMasterSourceID (0 and 1) as the columns for long-to-int
		/// handling; the array is built on the first call and reused.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				_rowDataLong2IntComns = new int[] 
				{
					ColumnId, 
					ColumnMasterSourceID, 
				};
			}
			return _rowDataLong2IntComns;
		}

		#endregion Public Methods

		#region Private Fields

		private static VELBELIO.Data.DB.DbTable TableData = new NextDbTable(
				"Source",
				"Sources",
				new VELBELIO.Data.DB.DbColumn[]
					{
						new VELBELIO.Data.DB.DbColumn("ID", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager) { AllowDBNull = false},
						new VELBELIO.Data.DB.DbColumn("MasterSourceID", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("PageNumber", ColumnType.String, 10001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("Comment", ColumnType.Memo, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("IncludeComment", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("Footnote", ColumnType.String, 10001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("Abbreviated", ColumnType.String, 1001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("MediaLinkedCounts", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("PID", ColumnType.String, 250, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("CreateDate", ColumnType.DateTime, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("UpdateDate", ColumnType.DateTime, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("UID", ColumnType.String, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager) { AllowDBNull = false },
					});

		private static VELBELIO.Data.DB.DbLink[] LinkData;

		private static NextDbTrigger[] _triggers;

		private int[] _rowDataLong2IntComns;

		#endregion Private Fields

		#region Private Properties

		private static NextDbTrigger[] Triggers
		{
			get
			{
				if (_triggers == null)
				{
					// Updating a Source touches the SourceLink rows whose SourceID column equals
					// this Source's ID. The behavior maps ColumnId to destination ColumnUID and
					// uses the current date and time as the value.
					_triggers = new NextDbTrigger[]
					{
						// Source update - touch the source links of this source.
						new NextDbTrigger
						{
							DataObject = NextDbUtil.SourceLink,
							Operation = TriggerOperation.Update,
							Filter = new TriggerFilter { Criteria = new Tuple<int, int, TriggerDataOption>[] { new Tuple<int, int, TriggerDataOption>(NextDbSourceLinkMetaData.ColumnSourceID, (int)NextDbSourceMetaData.ColumnId, TriggerDataOption.Current) } },
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior { SourceColumn = ColumnId, DestinationColumn = ColumnUID, Transform = (c, d) => c.CurrentDateTime},
							}
						},
					};
				}
				return _triggers;
			}
		}

		#endregion Private Properties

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
		/// Forwards to the static Link, so the interface path and the static path share one array.
		/// </summary>
		DbLink[] IDbDataObjectMetaData.Link
		{
			get
			{
				return Link;
			}
		}

		public static DbLink[] Link
		{
			get
			{
				if (LinkData == null)
				{
					// Note, Task and MediaLink are linked through their column 1, and SourceLink
					// through its SourceID column. All four use Unlink as the removal behavior,
					// unlike the Delete links of FactType and Repository.
					LinkData = new DbLink[]
						{
							new DbLink(NextDbUtil.Note, 1, LinkRemove.Unlink),
							new DbLink(NextDbUtil.Task, 1, LinkRemove.Unlink),
							new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.Unlink),
							new DbLink(NextDbUtil.SourceLink, NextDbSourceLinkMetaData.ColumnSourceID, LinkRemove.Unlink),
						};
				}
				return LinkData;
			}
		}

		NextDbTrigger[] IDbRecordMetaData.Triggers
		{
			get
			{
				return Triggers;
			}
		}
	}
}
