/*
 * Describes the ChildRelationship table: twelve column positions, the DbColumn definitions behind
 * them, no links, and a set of row triggers. The triggers react to an insert, update or delete on
 * this table by writing the current time into a column of the Person row matched through PersonID
 * (column 1) and of the Relationship row matched through RelationshipID (column 2). Rows are read
 * by position, so the Column* constants, the DbColumn array order and the indexes used in trigger
 * conditions must all agree. The interface members hand out the same static table, link and
 * trigger data, and the trigger array is built lazily on first access.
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

	/// Metadata for the ChildRelationship Container
	/// </summary>
	///
	public class NextDbChildRelationshipMetaData : IDbRecordMetaData
	{
		/// <summary>
		/// Static cache for the trigger list, shared by every instance; it stays null until the
		/// Triggers getter first runs.
		/// </summary>
		private static NextDbTrigger[] _triggers;
		private static NextDbTrigger[] Triggers
		{
			get
			{
				// The list is built on the first read only, and later reads return the same array,
				// so changing one of its elements changes it for every user of this metadata.
				if (_triggers == null)
				{
					// Eight triggers in Person/Relationship pairs: update matched on the old row,
					// update matched on the new row, delete, and insert. The update pairs run
					// against both row images, so one update that changes Nature1 and moves
					// PersonID from 5 to 9 stamps both person 5 and person 9.
					_triggers = new NextDbTrigger[]
					{
						new NextDbTrigger()
						{
							// Fires only when Nature1 (3), Nature2 (4) or Preferred (7) differ
							// between the old and new row. A change to ChildOrder or Private alone
							// stamps nothing. A null or DBNull Preferred counts as no value,
							// which differs from true or false.
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Update, Condition =
							c =>
								c.Old[3].ToInt32() != c.New[3].ToInt32() || c.Old[4].ToInt32() != c.New[4].ToInt32() ||
								(c.Old[7] as bool?) != (c.New[7] as bool?),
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
									// The filter pairs Person column 0 with column 1 (PersonID) of
									// the old row, and the behavior writes into Person column 24.
									// Transform ignores its source value d and returns
									// c.CurrentDateTime, so the stored value is the time of the
									// change, not the ID in column 1.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Relationship, Operation = TriggerOperation.Update, Condition =
							c =>
								c.Old[3].ToInt32() != c.New[3].ToInt32() || c.Old[4].ToInt32() != c.New[4].ToInt32() ||
								(c.Old[7] as bool?) != (c.New[7] as bool?),
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 2, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Same rule for the Relationship row, matched on the old row's
									// RelationshipID (column 2) and stamped in its column 10.
									SourceColumn = 2, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Update, Condition =
							c =>
								c.Old[3].ToInt32() != c.New[3].ToInt32() || c.Old[4].ToInt32() != c.New[4].ToInt32() ||
								(c.Old[7] as bool?) != (c.New[7] as bool?),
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
									// Mirror of the first trigger using the new row's PersonID, so
									// the person the row now points at is stamped too.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Relationship, Operation = TriggerOperation.Update, Condition =
							c =>
								c.Old[3].ToInt32() != c.New[3].ToInt32() || c.Old[4].ToInt32() != c.New[4].ToInt32() ||
								(c.Old[7] as bool?) != (c.New[7] as bool?),
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 2, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// ColumnSyncVersion is this class's own constant, value 10, so
									// this writes Relationship column 10 exactly as the old-row
									// trigger does; changing that constant would also move this
									// target.
									SourceColumn = 2, DestinationColumn = ColumnSyncVersion,
									Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Delete,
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
									// Delete triggers set no Condition, so they are not gated on
									// Nature1, Nature2 or Preferred, and they match on the old row
									// because a delete has no new image.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Relationship, Operation = TriggerOperation.Delete,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 2, TriggerDataOption.Old),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Relationship counterpart of the delete trigger, matched on
									// the removed row's RelationshipID.
									SourceColumn = 2, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Person, Operation = TriggerOperation.Insert,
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
									// Insert triggers likewise set no Condition and match on the
									// new row, the only image an insert provides.
									SourceColumn = 1, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
						new NextDbTrigger()
						{
							DataObject = NextDbUtil.Relationship, Operation = TriggerOperation.Insert,
							Filter = new TriggerFilter()
							{
								Criteria =
									new Tuple<int, object, TriggerDataOption>[]
									{
										new Tuple<int, object, TriggerDataOption>(0, 2, TriggerDataOption.New),
									},
							},
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior
								{
									// Again resolves to Relationship column 10 through this
									// class's ColumnSyncVersion.
									SourceColumn = 2, DestinationColumn = ColumnSyncVersion,
									Transform = (c, d) => c.CurrentDateTime,
								},
							},
						},
					};
				}

				return _triggers;
			}
		}

		/// <summary>
		/// Static access for code without an instance; the explicit interface members below return
		/// the same static data.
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

		/// PersonID column
		/// Type: long
		/// Native Type: Int64
		/// </summary>

		public const int ColumnPersonId = 1;

		/// <summary>

		/// RelationshipID column
		/// Type: long
		/// Native Type: Int64
		/// </summary>

		public const int ColumnRelationshipId = 2;

		/// <summary>

		/// Nature1 column
		/// Type: int
		/// Native Type: Int32
		/// </summary>

		public const int ColumnNature1 = 3;

		/// <summary>

		/// Nature2 column
		/// Type: int
		/// Native Type: Int32
		/// </summary>

		public const int ColumnNature2 = 4;

		/// <summary>

		/// ChildOrder column
		/// Type: int
		/// Native Type: Int32
		/// </summary>

		public const int ColumnChildOrder = 5;

		/// <summary>

		/// Private column
		/// Type: bool
		/// Native Type: Boolean
		/// </summary>

		public const int ColumnPrivate = 6;

		/// <summary>

		/// Preferred column
		/// Type: bool
		/// Native Type: Boolean
		/// </summary>

		public const int ColumnPreferred = 7;

		/// <summary>

		/// CreateDate column
		/// Type: DateTimeEx
		/// Native Type: DateTime
		/// </summary>

		public const int ColumnCreateDate = 8;

		/// <summary>

		/// UpdateDate column
		/// Type: DateTimeEx
		/// Native Type: DateTime
		/// </summary>

		public const int ColumnUpdateDate = 9;

		/// <summary>

		/// SyncVersion column
		/// Type: long
		/// Native Type: Int64
		/// </summary>

		public const int ColumnSyncVersion = 10;

		/// <summary>

		/// UID column
		/// Type: string
		/// Native Type: String
		/// </summary>

		public const int ColumnUID = 11;

		/// <summary>
		/// Entries must stay in the order of the Column* constants, because index 3 in a trigger
		/// reads the fourth entry. Nature1, Nature2 and ChildOrder are stored as Int64 although the
		/// conditions read them with ToInt32. ID and UID reject DBNull, and ID, PersonID,
		/// RelationshipID and UpdateDate get search indexes.
		/// </summary>
		private static NextDbTable TableData = new NextDbTable("ChildRelationship", "ChildRelationships", new DbColumn[]
		{
			new DbColumn("ID", ColType.Int64, 0, IndexType.Search) { AllowDBNull = false },
			new DbColumn("PersonID", ColType.Int64, 0, IndexType.Search),
			new DbColumn("RelationshipID", ColType.Int64, 0, IndexType.Search),
			new DbColumn("Nature1", ColType.Int64, 0, IndexType.None),
			new DbColumn("Nature2", ColType.Int64, 0, IndexType.None),
			new DbColumn("ChildOrder", ColType.Int64, 0, IndexType.None),
			new DbColumn("Private", ColType.Boolean, 0, IndexType.None),
			new DbColumn("Preferred", ColType.Boolean, 0, IndexType.None),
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
		/// Per-instance cache, unlike the static trigger list; it is filled on the first call
		/// below.
		/// </summary>
		private int[] _rowDataLong2IntComns;

		/// <summary>
		/// Returns positions 0, 1 and 2 (ID, PersonID, RelationshipID) as the long-to-int columns.
		/// Each call on one instance returns the same array.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				_rowDataLong2IntComns = new[] { ColumnId, ColumnPersonId, ColumnRelationshipId };
			}

			return _rowDataLong2IntComns;
		}
	}
}
