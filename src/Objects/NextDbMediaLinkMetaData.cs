/*
 * Describes the MediaLink table: ten column positions, their DbColumn definitions, no links, and
 * thirteen row triggers. A link row points at its owner through LinkID (column 1) and names the
 * owner's table in LinkTableID (column 2). Each trigger's Condition compares column 2 with the
 * LinkTableID of the Person, Fact or Source table, so only the matching owner type reacts. On an
 * insert, delete or update, the owner row matched through LinkID gets the current time in one of
 * its own columns, and deleting a person's link can also clear two Person columns.
 */
#pragma warning disable format

using System;


using CoreCommon = VELBELIO.Shared;
using CoreSharedData = TaldaTor.Shared.Data;
using VELBELIO.Data.DF.Utils;
using ColType = VELBELIO.Data.DB.ColumnType;
using IndexType = VELBELIO.Data.DB.IndexType;
using VELBELIO.Data.DB;
using CoreData = VELBELIO.Data.DF;
#pragma warning restore format
namespace VELBELIO.Data.NextDB.Objects
{
	/// <summary>

	/// Metadata for the MediaLink Container
	/// </summary>
	///
	public class NextDbMediaLinkMetaData : IDbRecordMetaData
	{
		/// <summary>
		/// Static cache shared by every instance; it stays null until the Triggers getter first
		/// runs.
		/// </summary>
		private static NextDbTrigger[] _triggers;
		private static NextDbTrigger[] Triggers
		{
			get
			{
				// The list is built once, on the first read, and returned unchanged afterwards.
				if (_triggers == null)
				{
					// Triggers come in Person, Fact, Source groups for insert, delete, update
					// matched on the new row and update matched on the old row, plus one extra
					// Person delete trigger. The stamped column depends on the owner table: 24 for
					// Person, 12 for Fact, 10 for Source.
					_triggers = new NextDbTrigger[]
					{
						new NextDbTrigger()
						{
							// Conditions convert column 2 with ToInt32 even though TableData
							// declares LinkTableID as Int64. A row whose LinkTableID matches none
							// of the three tables fires none of these triggers.
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Insert, Condition =
							c => c.New[2].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// The criteria pair Person column 0 with LinkID from the new
									// row. The transform ignores its input and writes
									// c.CurrentDateTime into Person column 24.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Fact, Operation = TriggerOperation.Insert, Condition =
							c => c.New[2].ToInt32() == NextDbFactMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Fact owners are stamped in their column 12.
									SourceColumn = 1, DestinationColumn = 12, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Source, Operation = TriggerOperation.Insert, Condition =
							c => c.New[2].ToInt32() == NextDbSourceMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Source owners are stamped in their column 10.
									SourceColumn = 1, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Delete, Condition =
							c => c.Old[2].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Two Person delete triggers share this Condition. This one
									// stamps column 24. The next adds a criterion pairing Person
									// column 19 with MediaFileID (column 3) of the old row and
									// sets Person columns 19 and 48 to null. For example, deleting
									// a link from person 5 to media file 7 stamps person 5, and
									// clears its columns 19 and 48 only if column 19 holds 7.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Delete, Condition =
							c => c.Old[2].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old),
										new Tuple<int, object, TriggerDataOption>(19, 3, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior { SourceColumn = 0, DestinationColumn = 19, Transform = (c, d) => null },
								new TriggerBehavior { SourceColumn = 0, DestinationColumn = 48, Transform = (c, d) => null },
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Fact, Operation = TriggerOperation.Delete, Condition =
							c => c.Old[2].ToInt32() == NextDbFactMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Fact deletes only stamp; no column is cleared for Fact or
									// Source owners.
									SourceColumn = 1, DestinationColumn = 12, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Source, Operation = TriggerOperation.Delete, Condition =
							c => c.Old[2].ToInt32() == NextDbSourceMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Source counterpart, stamping column 10 of the old owner.
									SourceColumn = 1, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Update, Condition =
							c => c.New[2].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Update triggers test no column change, so any update to a
									// link owned by a person stamps that person, even when only
									// FileOrder or Private changed.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Fact, Operation = TriggerOperation.Update, Condition =
							c => c.New[2].ToInt32() == NextDbFactMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Fact owner of the updated row, stamped in column 12.
									SourceColumn = 1, DestinationColumn = 12, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Source, Operation = TriggerOperation.Update, Condition =
							c => c.New[2].ToInt32() == NextDbSourceMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Source owner of the updated row, stamped in column 10.
									SourceColumn = 1, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Update, Condition =
							c => c.Old[2].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// The old-row set repeats the update triggers against the old
									// image. Moving a link from person 5 to person 9, or from a
									// Fact to a Person, therefore stamps both the previous and the
									// new owner. When the owner is unchanged, both sets match the
									// same row.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Fact, Operation = TriggerOperation.Update, Condition =
							c => c.Old[2].ToInt32() == NextDbFactMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Previous Fact owner, stamped in column 12.
									SourceColumn = 1, DestinationColumn = 12, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Source, Operation = TriggerOperation.Update, Condition =
							c => c.Old[2].ToInt32() == NextDbSourceMetaData.Table.LinkTableID,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Previous Source owner, stamped in column 10.
									SourceColumn = 1, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
					};
				}

				return _triggers;
			}
		}

		/// <summary>
		/// Static access for code without an instance; the explicit interface members return the
		/// same static data.
		/// </summary>
		public static DbTable Table => TableData;
		DbTable IDbDataObjectMetaData.Table => TableData;
		DbLink[] IDbDataObjectMetaData.Link => LinkData;
		NextDbTrigger[] IDbRecordMetaData.Triggers => Triggers;


		/// <summary>

		/// Id column
		/// Type: long
		/// Native Type: Int64
		/// </summary>

		public const int ColumnId = 0;

		/// <summary>

		/// LinkID column
		/// Type: long
		/// Native Type: Int64
		/// </summary>

		public const int ColumnLinkID = 1;

		/// <summary>

		/// LinkTableID column
		/// Type: int
		/// Native Type: Int32
		/// </summary>

		public const int ColumnLinkTableID = 2;

		/// <summary>

		/// MediaFileID column
		/// Type: long
		/// Native Type: Int64
		/// </summary>

		public const int ColumnMediaFileID = 3;

		/// <summary>

		/// Private column
		/// Type: bool
		/// Native Type: Boolean
		/// </summary>

		public const int ColumnPrivate = 4;

		/// <summary>

		/// FileOrder column
		/// Type: int
		/// Native Type: Int32
		/// </summary>

		public const int ColumnFileOrder = 5;

		/// <summary>

		/// CreateDate column
		/// Type: DateTimeEx
		/// Native Type: DateTime
		/// </summary>

		public const int ColumnCreateDate = 6;

		/// <summary>

		/// UpdateDate column
		/// Type: DateTimeEx
		/// Native Type: DateTime
		/// </summary>

		public const int ColumnUpdateDate = 7;

		/// <summary>

		/// SyncVersion column
		/// Type: long
		/// Native Type: Int64
		/// </summary>

		public const int ColumnSyncVersion = 8;

		/// <summary>

		/// UID column
		/// Type: string
		/// Native Type: String
		/// </summary>

		public const int ColumnUID = 9;

		/// <summary>
		/// Entries must follow the order of the Column* constants. LinkTableID and FileOrder are
		/// stored as Int64. ID and UID reject DBNull, and only ID and UpdateDate are
		/// search-indexed, so LinkID and MediaFileID carry no index here.
		/// </summary>
		private static NextDbTable TableData = new NextDbTable("MediaLink", "MediaLink", new DbColumn[]
		{
			new DbColumn("ID", ColType.Int64, 0, IndexType.Search) { AllowDBNull = false },
			new DbColumn("LinkID", ColType.Int64, 0, IndexType.None),
			new DbColumn("LinkTableID", ColType.Int64, 0, IndexType.None),
			new DbColumn("MediaFileID", ColType.Int64, 0, IndexType.None),
			new DbColumn("Private", ColType.Boolean, 0, IndexType.None),
			new DbColumn("FileOrder", ColType.Int64, 0, IndexType.None),
			new DbColumn("CreateDate", ColType.DateTime, 0, IndexType.None),
			new DbColumn("UpdateDate", ColType.DateTime, 0, IndexType.Search),
			new DbColumn("SyncVersion", ColType.Int64, 0, IndexType.None),
			new DbColumn("UID", ColType.String, 0, IndexType.None) { AllowDBNull = false },
		}
		);

		/// <summary>
		/// No links are declared, so Link yields an empty array rather than null.
		/// </summary>
		private static DbLink[] LinkData = new DbLink[] { };
		/// <summary>
		/// Per-instance cache, filled on the first call below.
		/// </summary>
		private int[] _rowDataLong2IntComns;

		/// <summary>
		/// Returns positions 0, 1 and 3 (ID, LinkID, MediaFileID) as the long-to-int columns,
		/// leaving out LinkTableID at 2. Each call on one instance returns the same array.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				_rowDataLong2IntComns = new[] { ColumnId, ColumnLinkID, ColumnMediaFileID };
			}

			return _rowDataLong2IntComns;
		}
	}
}
