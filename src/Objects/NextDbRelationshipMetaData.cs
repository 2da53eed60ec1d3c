/*
 * Describes the Relationships table for the NextDB layer: its column list, four links declared
 * with cascade removal, and four update triggers that target Person data. The order of TableData's
 * columns is the index scheme used by the Column constants, the DbColumn properties and the
 * trigger lambdas, so all three must change together. The link and trigger arrays are built on
 * first access and then reused, and each explicit interface member returns the same static table
 * or array as its public static counterpart.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbRelationshipMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        /// <summary>
        /// Thirteen columns at indexes 0 to 12; ID and UID are the only ones explicitly set to
        /// AllowDBNull = false, and ID, Person1ID, Person2ID and UpdateDate are declared with
        /// IndexType.Key.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable(
            "Relationship",
            "Relationships",
            new DbColumn[]{
		        new DbColumn(
					"ID",
					ColumnType.Int32,
					0,
					IndexType.Key) {AllowDBNull = false},
				new DbColumn(
					"Person1ID",
					ColumnType.Int32,
					0,
					IndexType.Key),
				new DbColumn(
					"Person2ID",
					ColumnType.Int32,
					0,
					IndexType.Key),
				new DbColumn(
					"RelType"),
				new DbColumn(
					"Status"),
				new DbColumn(
					"Nature"),
				new DbColumn(
					"Order1"),
				new DbColumn(
					"Order2"),
				new DbColumn(
					"Private",
					ColumnType.Boolean),
				new DbColumn(
					"CreateDate",
					ColumnType.DateTime),
				new DbColumn(
					"UpdateDate",
					ColumnType.DateTime,
					0,
					IndexType.Key),
				new DbColumn(
					"SyncVersion"),
				new DbColumn(
					"UID",
					ColumnType.String,
					0,
					IndexType.None){AllowDBNull = false}});

        /// <summary>
        /// Static access to the same table instance that the interface property returns.
        /// </summary>
        public static DbTable Table
        {
            get
            {
                return TableData;
            }
        }

        /// <summary>
        /// Interface view of the same static TableData.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table
        {
            get
            {
                return TableData;
            }
        }

        private static DbLink[] LinkData;

        public static DbLink[] Link
        {
            get
            {
                // Built on the first read and kept in the static field; each of the four links is
                // declared with LinkRemove.CascadeRemove.
                if (LinkData == null)
                {
                    LinkData = new DbLink[] {                        
                        new DbLink(NextDbUtil.ChildRelationship, 2, LinkRemove.CascadeRemove),
                        new DbLink(NextDbUtil.Fact, 1, LinkRemove.CascadeRemove),
                        new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.CascadeRemove),
                        new DbLink(NextDbUtil.Note, 1, LinkRemove.CascadeRemove),
                    };
                }
                return LinkData;
            }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            get
            {
                return Link;
            }
        }

        private static NextDbTrigger[] _triggers;

        /// <summary>
        /// Four triggers, all on Person data with TriggerOperation.Update, that differ only in the
        /// filter's second value (1 or 2), its TriggerDataOption (Old or New) and the behavior's
        /// source column (Person1ID or Person2ID). Each behavior's Transform yields
        /// c.CurrentDateTime for destination column 24.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new NextDbTrigger[]{
                        new NextDbTrigger() {
                            // Each filter holds a single criterion tuple whose first item is 0 and
                            // whose last item picks old or new row data.
                            DataObject = NextDbUtil.Person,
                            Filter = new TriggerFilter(){ Criteria = new Tuple<int, object, TriggerDataOption>[]{ new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.Old) } },
                            Operation = TriggerOperation.Update,
                            Condition = c => 
                            {
                                // The condition returns false only when Person1ID, Person2ID,
                                // Nature, Status and Private all match between the old and new
                                // row, with a missing person id counted as 0. RelType, Order1,
                                // Order2 and the dates are not compared, so a change only to
                                // Order1, say from 1 to 2, gives false, while Status going from 1
                                // to 2 gives true.
                                if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson1ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson1ID] ?? 0))
                                {
                                    // Nature and Status are passed without a ?? 0 fallback, unlike
                                    // the person ids.
                                    if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson2ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson2ID] ?? 0) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnNature]) == IntegralUnboxing.ToInt32(c.New[ColumnNature]) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnStatus]) == IntegralUnboxing.ToInt32(c.New[ColumnStatus]))
                                    {
                                        if(BooleanUnboxing.ToBool(c.Old[ColumnPrivate]) == BooleanUnboxing.ToBool(c.New[ColumnPrivate]))
                                            return false;
                                    }
                                }
                                // Any difference in the compared fields reaches here, e.g.
                                // Person2ID changing from 7 to 9, or the Private flag flipping.
                                return true;
                            },
                            Behaviors = new TriggerBehavior[]{ 
                                new TriggerBehavior() { 
                                    // Transform ignores its second argument and returns only the
                                    // context's CurrentDateTime, so the value produced does not
                                    // depend on the source column's contents.
                                    SourceColumn = ColumnPerson1ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) => c.CurrentDateTime 
                                }
                            }
                        },
                        new NextDbTrigger() {
                            DataObject = NextDbUtil.Person,
                            Filter = new TriggerFilter(){ Criteria = new Tuple<int, object, TriggerDataOption>[]{ new Tuple<int, object, TriggerDataOption>(0, 2, TriggerDataOption.Old) } },
                            Operation = TriggerOperation.Update,
                            Condition = c => 
                            {
                                // Identical to the first trigger's condition; an edit to one must
                                // be copied to all four.
                                if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson1ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson1ID] ?? 0))
                                {
                                    if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson2ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson2ID] ?? 0) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnNature]) == IntegralUnboxing.ToInt32(c.New[ColumnNature]) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnStatus]) == IntegralUnboxing.ToInt32(c.New[ColumnStatus]))
                                    {
                                        if(BooleanUnboxing.ToBool(c.Old[ColumnPrivate]) == BooleanUnboxing.ToBool(c.New[ColumnPrivate]))
                                            return false;
                                    }
                                }
                                return true;
                            },
                            Behaviors = new TriggerBehavior[]{ 
                                new TriggerBehavior() { 
                                    // Person2ID is the source column for the two triggers whose
                                    // filter value is 2.
                                    SourceColumn = ColumnPerson2ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) => c.CurrentDateTime 
                                }
                            }
                        },
                        new NextDbTrigger() {
                            DataObject = NextDbUtil.Person,
                            Filter = new TriggerFilter(){ Criteria = new Tuple<int, object, TriggerDataOption>[]{ new Tuple<int, object, TriggerDataOption>(0, 1, TriggerDataOption.New) } },
                            Operation = TriggerOperation.Update,
                            Condition = c => 
                            {
                                // Same condition again; this trigger differs from the first only
                                // by TriggerDataOption.New in its filter.
                                if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson1ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson1ID] ?? 0))
                                {
                                    if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson2ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson2ID] ?? 0) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnNature]) == IntegralUnboxing.ToInt32(c.New[ColumnNature]) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnStatus]) == IntegralUnboxing.ToInt32(c.New[ColumnStatus]))
                                    {
                                        if(BooleanUnboxing.ToBool(c.Old[ColumnPrivate]) == BooleanUnboxing.ToBool(c.New[ColumnPrivate]))
                                            return false;
                                    }
                                }
                                return true;
                            },
                            Behaviors = new TriggerBehavior[]{ 
                                new TriggerBehavior() { 
                                    SourceColumn = ColumnPerson1ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) => c.CurrentDateTime 
                                }
                            }
                        },
                        new NextDbTrigger() {
                            DataObject = NextDbUtil.Person,
                            Filter = new TriggerFilter(){ Criteria = new Tuple<int, object, TriggerDataOption>[]{ new Tuple<int, object, TriggerDataOption>(0, 2, TriggerDataOption.New) } },
                            Operation = TriggerOperation.Update,
                            Condition = c => 
                            {
                                // Same condition; the New-option counterpart of the second
                                // trigger.
                                if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson1ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson1ID] ?? 0))
                                {
                                    if(IntegralUnboxing.ToInt32(c.Old[ColumnPerson2ID] ?? 0) == IntegralUnboxing.ToInt32(c.New[ColumnPerson2ID] ?? 0) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnNature]) == IntegralUnboxing.ToInt32(c.New[ColumnNature]) &&
                                        IntegralUnboxing.ToInt32(c.Old[ColumnStatus]) == IntegralUnboxing.ToInt32(c.New[ColumnStatus]))
                                    {
                                        if(BooleanUnboxing.ToBool(c.Old[ColumnPrivate]) == BooleanUnboxing.ToBool(c.New[ColumnPrivate]))
                                            return false;
                                    }
                                }
                                return true;
                            },
                            Behaviors = new TriggerBehavior[]{ 
                                new TriggerBehavior() { 
                                    SourceColumn = ColumnPerson2ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) => c.CurrentDateTime 
                                }
                            }
                        }
                    };
                }
                return _triggers;
            }
        }

        /// <summary>
        /// Interface access to the lazily built static trigger array.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get
            {
                return Triggers;
            }
        }

        /// <summary>
        /// Positions in TableData.Columns; index 3 (RelType) has no constant and is reached by a
        /// literal in RelationType.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnPerson1ID = 1;
        public const int ColumnPerson2ID = 2;
        public const int ColumnStatus = 4;
        public const int ColumnNature = 5;
        public const int ColumnOrder1 = 6;
        public const int ColumnOrder2 = 7;
        public const int ColumnPrivate = 8;
        public const int ColumnCreateDate = 9;
        public const int ColumnUpdateDate = 10;
        public const int ColumnSyncVersion = 11;
        public const int ColumnUID = 12;

        /// <summary>
        /// The columns by name, for the managers' SQL.
        /// </summary>
        public DbColumn ID => TableData.Columns[ColumnId];
        /// <summary>
        /// Each property indexes TableData.Columns with the constants above, so every caller gets
        /// the shared column objects.
        /// </summary>
        public DbColumn Person1ID => TableData.Columns[ColumnPerson1ID];
        public DbColumn Person2ID => TableData.Columns[ColumnPerson2ID];
        public DbColumn RelationType => TableData.Columns[3];
        public DbColumn Status => TableData.Columns[ColumnStatus];
        public DbColumn Nature => TableData.Columns[ColumnNature];
        public DbColumn Order1 => TableData.Columns[ColumnOrder1];
        public DbColumn Order2 => TableData.Columns[ColumnOrder2];
        public DbColumn IsPrivate => TableData.Columns[ColumnPrivate];
        public DbColumn CreateDate => TableData.Columns[ColumnCreateDate];
        public DbColumn UpdateDate => TableData.Columns[ColumnUpdateDate];
        public DbColumn SyncVersion => TableData.Columns[ColumnSyncVersion];
        public DbColumn UID => TableData.Columns[ColumnUID];

		/// <summary>
		/// Cached per instance, unlike the static link and trigger arrays.
		/// </summary>
		private int[] _rowDataLong2IntComns;

        /// <summary>
        /// Returns the indexes of ID, Person1ID and Person2ID, that is {0, 1, 2}, building the
        /// array on the first call. The same array is handed out every time, so a caller that
        /// writes into it changes what later calls see.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] { ColumnId, 
                    ColumnPerson1ID, ColumnPerson2ID };
            }
            return _rowDataLong2IntComns;
        }
    }
}
