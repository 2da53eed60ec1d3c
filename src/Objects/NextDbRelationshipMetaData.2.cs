/*
 * Describes the relationship table for the data layer: its twelve columns, four link entries to
 * other record kinds, and four update triggers fired by Person records. The schema and links are
 * reached through static members, and explicit interface members forward to them so the same
 * metadata is also available through IDbRecordMetaData. The links and triggers are built on first
 * read and then cached in static fields, while the long-to-int column list is cached per instance.
 * The ColumnX constants are positions in the TableData column array, so they must move with it.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using System;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Apart from the per-instance cache behind Compatibility_GetLongToIntColumns, all data lives
    /// in static fields, so every instance exposes the same table, links and triggers.
    /// </summary>
    public class NextDbRelationshipMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is the zero-based position of the column in TableData: ID is entry 0,
        /// Person1ID entry 1, and so on. Position 3, the RelType column, has no constant here,
        /// which is why Status jumps to 4.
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
        public const int ColumnUID = 11;

        /// <summary>
        /// Returns the same static NextDbTable to every caller; TableData is set by its field
        /// initializer when the type is initialised, so this getter never has to build it.
        /// </summary>
        public static DbTable Table { get { return TableData; } }
        /// <summary>
        /// Explicit implementation so callers holding the metadata through the interface get the
        /// same static table.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table { get { return TableData; } }

        /// <summary>
        /// Backing cache for Link; it stays null until Link is first read.
        /// </summary>
        static DbLink[] LinkData = null;

        public static DbLink[] Link
        {
            get
            {
                // The first read builds the array; every later read returns that same array
                // instance.
                if (LinkData == null)
                {
                    // Each entry pairs a record kind from NextDbUtil with a number (2 for
                    // ChildRelationship, 1 for the other three) and LinkRemove.Restrict, which all
                    // four entries share.
                    LinkData = new DbLink[]
                    {
                        new DbLink(NextDbUtil.ChildRelationship, 2, LinkRemove.Restrict),
                        new DbLink(NextDbUtil.Fact, 1, LinkRemove.Restrict),
                        new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.Restrict),
                        new DbLink(NextDbUtil.Note, 1, LinkRemove.Restrict),
                    };
                }

                return LinkData;
            }
        }

        /// <summary>
        /// Forwards to the static Link, so interface callers also trigger the lazy build.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link { get { return Link; } }

        /// <summary>
        /// Backing cache for Triggers, filled on first read.
        /// </summary>
        static NextDbTrigger[] _triggers = null;

        static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    // The four triggers share one Condition and one stamping behavior and differ
                    // only in their filter: Person1ID or Person2ID, matched with either
                    // TriggerDataOption.Old or TriggerDataOption.New.
                    _triggers = new NextDbTrigger[]
                    {
                        // When a Person is updated, stamp the date/time of the update on each
                        // relationship whose column Person1Id holds the old value
                        // when there has been a change to column Person1Id, Person2Id, Nature or Private
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) =>
                            {
                                // Returns true when Person1ID, Person2ID or Nature differ between
                                // c.Old and c.New; only when all three match does Private decide.
                                // Null person IDs count as 0 through ??, so null to 0 is not a
                                // change, while Nature and Private are converted without that
                                // fallback. Example: Person1ID 5→5, Person2ID 7→7, Nature 1→1,
                                // Private false→true gives true; all four unchanged gives false.
                                if ((c.Old[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32())
                                {
                                    if ((c.Old[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() &&
                                        c.Old[NextDbRelationshipMetaData.ColumnNature].ToInt32() == c.New[NextDbRelationshipMetaData.ColumnNature].ToInt32())
                                    {
                                        return c.Old[NextDbRelationshipMetaData.ColumnPrivate].ToBool() != c.New[NextDbRelationshipMetaData.ColumnPrivate].ToBool();
                                    }
                                }

                                // Reached when Person1ID differs, or when it matches but Person2ID
                                // or Nature differs, so the trigger fires whatever Private did.
                                return true;
                            },
                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(0, NextDbRelationshipMetaData.ColumnPerson1ID, TriggerDataOption.Old),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Reads the ColumnPerson1ID column and writes to destination
                                    // column 24; the Transform ignores the value d and returns
                                    // c.CurrentDateTime, so what is written depends only on the
                                    // trigger context, not on the source value.
                                    SourceColumn = NextDbRelationshipMetaData.ColumnPerson1ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) =>
                                    {
                                        return c.CurrentDateTime;
                                    },
                                }
                            }
                        },
                        // When a Person is updated, stamp the date/time of the update on each
                        // relationship whose column Person2Id holds the old value
                        // when there has been a change to column Person1Id, Person2Id, Nature or Private
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) =>
                            {
                                // Same condition as the first trigger; it is kept identical in all
                                // four, so editing one without the others makes them fire on
                                // different changes.
                                if ((c.Old[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32())
                                {
                                    if ((c.Old[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() &&
                                        c.Old[NextDbRelationshipMetaData.ColumnNature].ToInt32() == c.New[NextDbRelationshipMetaData.ColumnNature].ToInt32())
                                    {
                                        return c.Old[NextDbRelationshipMetaData.ColumnPrivate].ToBool() != c.New[NextDbRelationshipMetaData.ColumnPrivate].ToBool();
                                    }
                                }

                                return true;
                            },
                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(0, NextDbRelationshipMetaData.ColumnPerson2ID, TriggerDataOption.Old),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Source column switches to Person2ID to match this trigger's
                                    // Person2ID filter; destination column and timestamp are the
                                    // same as in the first trigger.
                                    SourceColumn = NextDbRelationshipMetaData.ColumnPerson2ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) =>
                                    {
                                        return c.CurrentDateTime;
                                    },
                                }
                            }
                        },
                        // When a Person is updated, stamp the date/time of the update on each
                        // relationship whose column Person1Id holds the new value
                        // when there have been changes to column Person1Id, Person2Id, Nature or Private
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) =>
                            {
                                // Third copy of the shared condition; this trigger and the next
                                // differ from the first two only in using TriggerDataOption.New in
                                // their filters.
                                if ((c.Old[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32())
                                {
                                    if ((c.Old[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() &&
                                        c.Old[NextDbRelationshipMetaData.ColumnNature].ToInt32() == c.New[NextDbRelationshipMetaData.ColumnNature].ToInt32())
                                    {
                                        return c.Old[NextDbRelationshipMetaData.ColumnPrivate].ToBool() != c.New[NextDbRelationshipMetaData.ColumnPrivate].ToBool();
                                    }
                                }

                                return true;
                            },
                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(0, NextDbRelationshipMetaData.ColumnPerson1ID, TriggerDataOption.New),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Same stamping behavior as the first trigger, paired here
                                    // with the New-value filter on Person1ID.
                                    SourceColumn = NextDbRelationshipMetaData.ColumnPerson1ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) =>
                                    {
                                        return c.CurrentDateTime;
                                    },
                                }
                            }
                        },
                        // When a Person is updated, stamp the date/time of the update on each
                        // relationship whose column Person2Id holds the new value
                        // when there have been changes to column Person1Id, Person2Id, Nature or Private
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) =>
                            {
                                if ((c.Old[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson1ID] ?? 0).ToInt32())
                                {
                                    if ((c.Old[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() == (c.New[NextDbRelationshipMetaData.ColumnPerson2ID] ?? 0).ToInt32() &&
                                        c.Old[NextDbRelationshipMetaData.ColumnNature].ToInt32() == c.New[NextDbRelationshipMetaData.ColumnNature].ToInt32())
                                    {
                                        return c.Old[NextDbRelationshipMetaData.ColumnPrivate].ToBool() != c.New[NextDbRelationshipMetaData.ColumnPrivate].ToBool();
                                    }
                                }

                                return true;
                            },
                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(0, NextDbRelationshipMetaData.ColumnPerson2ID, TriggerDataOption.New),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Same stamping behavior as the second trigger, paired here
                                    // with the New-value filter on Person2ID.
                                    SourceColumn = NextDbRelationshipMetaData.ColumnPerson2ID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) =>
                                    {
                                        return c.CurrentDateTime;
                                    },
                                }
                            }
                        },
                    };
                }

                // Returns the cached array; like Link, it is built once and shared by all
                // instances.
                return _triggers;
            }
        }

        /// <summary>
        /// Forwards to the private static Triggers, which is reachable from outside only through
        /// this interface member.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers { get { return Triggers; } }

        /// <summary>
        /// Instance-level cache, unlike the static caches above, so each metadata instance builds
        /// its own array once.
        /// </summary>
        int[] _rowDataLong2IntComns = null;

        /// <summary>
        /// Returns the positions {0, 1, 2} of ID, Person1ID and Person2ID; the array is built on
        /// the first call and the same array is returned afterwards.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[]
                {
                    ColumnId,
                    ColumnPerson1ID,
                    ColumnPerson2ID,
                };
            }

            return _rowDataLong2IntComns;
        }

        /// <summary>
        /// Schema of the twelve columns in the order the ColumnX constants index them, with logical
        /// name "Relationship" and tableName "Relationships". ID and UID are the ones that set
        /// AllowDBNull to false; ID, Person1ID, Person2ID and UpdateDate are indexed, and every
        /// column uses LoadType.Immediate.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            name: "Relationship",
            columns: new DbColumn[]
            {
                new DbColumn(name: "ID",          type: ColumnType.Integer,  size: 0, index: IndexType.Indexed, load: LoadType.Immediate) { AllowDBNull = false },
                new DbColumn(name: "Person1ID",   type: ColumnType.Integer,  size: 0, index: IndexType.Indexed, load: LoadType.Immediate),
                new DbColumn(name: "Person2ID",   type: ColumnType.Integer,  size: 0, index: IndexType.Indexed, load: LoadType.Immediate),
                new DbColumn(name: "RelType",     type: ColumnType.Integer,  size: 0, index: IndexType.None,    load: LoadType.Immediate),
                new DbColumn(name: "Status",      type: ColumnType.Integer,  size: 0, index: IndexType.None,    load: LoadType.Immediate),
                new DbColumn(name: "Nature",      type: ColumnType.Integer,  size: 0, index: IndexType.None,    load: LoadType.Immediate),
                new DbColumn(name: "Order1",      type: ColumnType.Integer,  size: 0, index: IndexType.None,    load: LoadType.Immediate),
                new DbColumn(name: "Order2",      type: ColumnType.Integer,  size: 0, index: IndexType.None,    load: LoadType.Immediate),
                new DbColumn(name: "Private",     type: ColumnType.Boolean,  size: 0, index: IndexType.None,    load: LoadType.Immediate),
                new DbColumn(name: "CreateDate",  type: ColumnType.DateTime, size: 0, index: IndexType.None,    load: LoadType.Immediate),
                new DbColumn(name: "UpdateDate",  type: ColumnType.DateTime, size: 0, index: IndexType.Indexed, load: LoadType.Immediate),
                new DbColumn(name: "UID",         type: ColumnType.String,   size: 0, index: IndexType.None,    load: LoadType.Immediate) { AllowDBNull = false },
            },
            tableName: "Relationships"
        );
    }
}
