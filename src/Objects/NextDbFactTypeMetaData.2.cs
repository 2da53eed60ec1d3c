/*
 * Describes the FactType table for the record layer: column index constants, the column schema, a
 * link to the Fact object and one update trigger, all exposed through IDbRecordMetaData. The
 * schema, links and triggers are static and shared by every instance, while the long-to-int column
 * list is cached per instance. Link and Triggers build their arrays on first read and return the
 * same array afterwards. The explicit interface members forward to those static members.
 */
using System;
using VELBELIO.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Objects
{
	public class NextDbFactTypeMetaData : IDbRecordMetaData
	{
		#region Public Fields

		/// <summary>
		/// Each constant is a position in the DbColumn array of TableData, so ColumnTag (6) reads
		/// the "Tag" entry; adding or moving a column means renumbering these to match.
		/// </summary>
		public const int ColumnId = 0;
		public const int ColumnName = 1;
		public const int ColumnShortName = 2;
		public const int ColumnAbbreviation = 3;
		public const int ColumnFactCategory = 4;
		public const int ColumnFactClass = 5;
		public const int ColumnTag = 6;
		public const int ColumnSentenceFormat = 7;
		public const int ColumnCreateDate = 8;
		public const int ColumnUpdateDate = 9;
		public const int ColumnUID = 10;

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Creates a one-element array on the first call. Its single entry defaults to 0, which is
		/// ColumnId, and later calls on this instance return that same array.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				_rowDataLong2IntComns = new int[1];
			}
			return _rowDataLong2IntComns;
		}

		#endregion Public Methods

		#region Private Fields

		private static VELBELIO.Data.DB.DbTable TableData = new NextDbTable(
				"FactType",
				"FactTypes",
				new VELBELIO.Data.DB.DbColumn[]
				{
					new VELBELIO.Data.DB.DbColumn("ID", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager) { AllowDBNull = false },
					new VELBELIO.Data.DB.DbColumn("Name", ColumnType.String, 1001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("ShortName", ColumnType.String, 1001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("Abbreviation", ColumnType.String, 1001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("FactCategory", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("FactClass", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("Tag", ColumnType.String, 1001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("SentenceFormat", ColumnType.String, 1001, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("CreateDate", ColumnType.DateTime, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("UpdateDate", ColumnType.DateTime, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager),
					new VELBELIO.Data.DB.DbColumn("UID", ColumnType.String, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager) { AllowDBNull = false }
				});

		/// <summary>
		/// Left null until Link is first read.
		/// </summary>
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
					// Built once on first read. The single trigger updates Fact rows selected by
					// the filter, which pairs Fact column 3 with this row's ColumnId value. Its
					// behavior writes the current date and time to destination column 12.
					_triggers = new NextDbTrigger[]
					{
						// Event fact type renamed - touch the facts of that type.
						new NextDbTrigger
						{
							// Fires only when the old Tag is "EVEN" and the Name differs between
							// the old and new rows. For example, renaming "Birth" to "Born" fires
							// the trigger, while saving with the same name does not.
							DataObject = NextDbUtil.Fact,
							Operation = TriggerOperation.Update,
							Condition = c => ((string)c.Old[ColumnTag]) == "EVEN" && ((string)c.New[ColumnName]) != ((string)c.Old[ColumnName]),
							Filter = new TriggerFilter { Criteria = new Tuple<int, int, TriggerDataOption>[] { new Tuple<int, int, TriggerDataOption>(3, ColumnId, TriggerDataOption.Current) } },
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior { SourceColumn = ColumnId, DestinationColumn = 12, Transform = (c, d) => c.CurrentDateTime },
							}
						}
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

		DbLink[] IDbDataObjectMetaData.Link
		{
			get
			{
				return Link;
			}
		}

		/// <summary>
		/// Public and static, so links can be read without an instance; the array is built on first
		/// access and reused.
		/// </summary>
		public static DbLink[] Link
		{
			get
			{
				if (LinkData == null)
				{
					LinkData = new DbLink[]
						{
							new DbLink(NextDbUtil.Fact, 3, LinkRemove.Delete)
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
