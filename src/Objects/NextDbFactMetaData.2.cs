/*
 * Describes the fact table to the NextDB layer: its 19 columns, the objects it links to, and a set
 * of triggers that push changes from a fact row into Person and Relationship rows. The column
 * ordinals are fixed constants that the links, the trigger conditions and the trigger source
 * columns all reuse. Links and triggers are built lazily on the first read of their static
 * properties and then cached, so every caller shares the same arrays. Each trigger behaviour
 * copies one fact column into a numbered destination column of its target. Some behaviours first
 * pass the value through a transform that decodes a name or a date, or looks up a place.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Everything except the compatibility cache is static, so all instances return the same Table,
    /// Link and Triggers.
    /// </summary>
    public class NextDbFactMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Ordinals of the columns in TableData. Each one equals its column's position in the
        /// constructor list, from ID at 0 to UID at 18. Inserting or reordering a DbColumn shifts
        /// every later index, so the constants, links, triggers and the compatibility list must all
        /// move with it.
        /// </summary>
        public const int ColumnId = 0;
        /// <summary>
        /// Read by the timestamp triggers as their source column, and the column that the media
        /// link, source link and note entries key on.
        /// </summary>
        public const int ColumnLinkID = 1;
        /// <summary>
        /// The timestamp triggers compare this value with the Person and Relationship tables'
        /// LinkTableID to decide which target a fact is stamped on.
        /// </summary>
        public const int ColumnLinkTableID = 2;
        public const int ColumnFactTypeID = 3;
        public const int ColumnPrivate = 4;
        public const int ColumnPreferred = 5;
        public const int ColumnDate = 6;
        public const int ColumnPlaceID = 7;
        public const int ColumnText = 8;
        public const int ColumnMediaLinkedCounts = 9;
        public const int ColumnSourceLinkedCounts = 10;
        public const int ColumnCreateDate = 11;
        public const int ColumnUpdateDate = 12;
        public const int ColumnStatus = 13;
        public const int ColumnDateSort1 = 14;
        public const int ColumnDateSort2 = 15;
        public const int ColumnDateModifier1 = 16;
        public const int ColumnDateModifier2 = 17;
        public const int ColumnUID = 18;

        /// <summary>
        /// Built once when the class is initialised, and returned by both Table getters. ID and UID
        /// are the only columns that explicitly refuse nulls. ID, PlaceID and UpdateDate carry
        /// non-unique indexes. Text is sized 1001, and the string columns Date and Status are sized
        /// 255.
        /// </summary>
        private static readonly NextDbTable TableData = new NextDbTable(
            "Fact",
            "Facts",

            new DbColumn("ID", ColumnType.Int, 0, IndexType.NonUnique)
            { AllowDBNull = false },
            new DbColumn("LinkID", ColumnType.Int),
            new DbColumn("LinkTableID", ColumnType.Int),
            new DbColumn("FactTypeID", ColumnType.Int),
            new DbColumn("Private", ColumnType.Boolean),
            new DbColumn("Preferred", ColumnType.Boolean),
            new DbColumn("Date", ColumnType.String, 255),
            new DbColumn("PlaceID", ColumnType.Int, 0, IndexType.NonUnique),
            new DbColumn("Text", ColumnType.String, 1001),
            new DbColumn("MediaLinkedCounts", ColumnType.Int),
            new DbColumn("SourceLinkedCounts", ColumnType.Int),
            new DbColumn("CreateDate", ColumnType.DateTime),
            new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.NonUnique),
            new DbColumn("Status", ColumnType.String, 255),

            new DbColumn("DateSort1", ColumnType.Int),
            new DbColumn("DateSort2", ColumnType.Int),
            new DbColumn("DateModifier1", ColumnType.Int),
            new DbColumn("DateModifier2", ColumnType.Int),

            new DbColumn("UID", ColumnType.String) { AllowDBNull = false }
        );

        /// <summary>
        /// Static access for code with no instance; it returns the same table object as the
        /// interface member below.
        /// </summary>
        public static DbTable Table
        {
            get { return TableData; }
        }

        /// <summary>
        /// Explicit implementation of the IDbDataObjectMetaData member that IDbRecordMetaData
        /// brings in.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        /// <summary>
        /// Cache behind Link; it stays null until the first read.
        /// </summary>
        private static DbLink[] LinkData;
        public static DbLink[] Link
        {
            get
            {
                // Built only on the first read. Later reads return this same array, so any change
                // a caller makes to its elements is seen by every other caller.
                if (LinkData == null)
                {
                    // Each DbLink pairs an object with a column of this table and a removal mode.
                    // The media link, source link and note entries key on LinkID with
                    // DependentOnce. The five Person entries key on other columns with
                    // DependentForever.
                    LinkData = new DbLink[]
                            {
                                new DbLink(NextDbUtil.MediaLink, ColumnLinkID, LinkRemove.DependentOnce),
                                new DbLink(NextDbUtil.SourceLink, ColumnLinkID, LinkRemove.DependentOnce),
                                new DbLink(NextDbUtil.Note, ColumnLinkID, LinkRemove.DependentOnce),
                                new DbLink(NextDbUtil.Person, ColumnMediaLinkedCounts, LinkRemove.DependentForever),
                                new DbLink(NextDbUtil.Person, ColumnStatus, LinkRemove.DependentForever),
                                new DbLink(NextDbUtil.Person, ColumnDateModifier2, LinkRemove.DependentForever),
                                new DbLink(NextDbUtil.Person, ColumnFactTypeID, LinkRemove.DependentForever),
                                new DbLink(NextDbUtil.Person, ColumnPreferred, LinkRemove.DependentForever),
                            };
                }

                return LinkData;
            }
        }

        /// <summary>
        /// Interface view of the same lazily built array.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link => Link;

        /// <summary>
        /// Transform for the start of a date. It casts the raw Date value to string, decodes it,
        /// validates it, and returns the SortDate of the first tuple item. The context argument is
        /// unused; the signature exists to fit TriggerBehavior.Transform.
        /// </summary>
        private static object FetchSortDate1(NextDbTriggerContext c, object d)
        {
            return DateValidator.Validate(((string)d).DecodeDate()).Item1.SortDate;
        }

        /// <summary>
        /// Same path as FetchSortDate1, but returns the SortModifier of the validated start date.
        /// </summary>
        private static object FetchSortModifier1(NextDbTriggerContext c, object d)
        {
            return DateValidator.Validate(((string)d).DecodeDate()).Item1.SortModifier;
        }

        /// <summary>
        /// Reads the end of a range without validation. When the decoded value is not a DateRange,
        /// the as cast yields null and the ?. returns null, so a single date writes null. A range
        /// such as "from 1850 to 1860" writes the SortDate of its 1860 end.
        /// </summary>
        private static object FetchSortDate2(NextDbTriggerContext c, object d)
        {
            return (((string)d).DecodeDate() as DateRange)?.End.SortDate;
        }

        /// <summary>
        /// Counterpart of FetchSortDate2 for End.SortModifier; it gives null for anything that is
        /// not a DateRange.
        /// </summary>
        private static object FetchSortModifier2(NextDbTriggerContext c, object d)
        {
            return (((string)d).DecodeDate() as DateRange)?.End.SortModifier;
        }

        /// <summary>
        /// Cache behind Triggers; it is filled on the first read and then reused.
        /// </summary>
        private static NextDbTrigger[] _triggers;
        /// <summary>
        /// Each trigger names a target object, an operation, a Condition on this fact's Old or New
        /// row, a Filter and its Behaviors. Update triggers filter with Current, Delete triggers
        /// with Old and Insert triggers with New. A behaviour without a Transform carries the fact
        /// value as it is.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            // Three of the triggers below fire when PlaceID changes. The comparison is between
            // nullable ints, so null to 5 fires and null to null does not. Each of these triggers
            // copies the id into one destination column. It also writes the place's Name into
            // another, looked up through the place manager of the target's NextDB, or null when
            // the id was cleared.
            get
            {
                // Three date triggers compare the Date strings with Equals and each fills six
                // destination columns: the raw string, the start and end sort values and modifiers
                // through the Fetch helpers, and a year. The year falls back to SDNDate.MaxYear
                // when the string is null, so clearing a date writes MaxYear rather than null. The
                // second date trigger also falls back when DecodeDate itself returns null.
                if (_triggers == null)
                    _triggers = new[]
                    {
                        new NextDbTrigger()
                        {
                            // The first two triggers run on Person updates whose Text changed.
                            // Because object.Equals is used, a change from null to an empty string
                            // counts as a change. The first trigger calls PersonName.Decode once
                            // per behaviour and writes the family, given, suffix, full and
                            // reversed names to five destination columns. The second is filtered
                            // on Preferred rather than FactTypeID and copies Text unchanged into a
                            // single column.
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !Equals(c.New[ColumnText], c.Old[ColumnText]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(ColumnFactTypeID, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnText, DestinationColumn = 27, Transform = (c, d) => PersonName.Decode((string)d).FamilyName },
                                new TriggerBehavior() { SourceColumn = ColumnText, DestinationColumn = 26, Transform = (c, d) => PersonName.Decode((string)d).GivenName },
                                new TriggerBehavior() { SourceColumn = ColumnText, DestinationColumn = 28, Transform = (c, d) => PersonName.Decode((string)d).NameSuffix },
                                new TriggerBehavior() { SourceColumn = ColumnText, DestinationColumn = 29, Transform = (c, d) => PersonName.Decode((string)d).FullName },
                                new TriggerBehavior() { SourceColumn = ColumnText, DestinationColumn = 30, Transform = (c, d) => PersonName.Decode((string)d).FullNameReversed },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !Equals(c.New[ColumnText], c.Old[ColumnText]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(ColumnPreferred, 0, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnText, DestinationColumn = 4 },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPlaceID].ToNInt32() != c.Old[ColumnPlaceID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(9, 0, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnPlaceID, DestinationColumn = 8 },
                                new TriggerBehavior() { SourceColumn = ColumnPlaceID, DestinationColumn = 7,
                                Transform = (c, d) => d != null ? ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbPlaceManager.Get(d.ToInt32()).Name : null },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPlaceID].ToNInt32() != c.Old[ColumnPlaceID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(13, 0, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnPlaceID, DestinationColumn = 12 },
                                new TriggerBehavior() { SourceColumn = ColumnPlaceID, DestinationColumn = 11,
                                Transform = (c, d) => d != null ? ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbPlaceManager.Get(d.ToInt32()).Name : null },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPlaceID].ToNInt32() != c.Old[ColumnPlaceID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(17, 0, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnPlaceID, DestinationColumn = 16 },
                                new TriggerBehavior() { SourceColumn = ColumnPlaceID, DestinationColumn = 15,
                                Transform = (c, d) => d != null ? ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbPlaceManager.Get(d.ToInt32()).Name : null },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !Equals(c.New[ColumnDate], c.Old[ColumnDate]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(9, 0, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 6 },
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 31, Transform = FetchSortDate1},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 33, Transform = FetchSortModifier1},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 32, Transform = FetchSortDate2},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 34, Transform = FetchSortModifier2},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 35, Transform =
                                    (c, d) => { var year = ((string)d)?.DecodeDate().Year; return year ?? SDNDate.MaxYear; } },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !Equals(c.New[ColumnDate], c.Old[ColumnDate]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(13, 0, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 10 },
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 36, Transform = FetchSortDate1},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 38, Transform = FetchSortModifier1},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 37, Transform = FetchSortDate2},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 39, Transform = FetchSortModifier2},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 40, Transform =
                                    (c, d) => { var year = ((string)d)?.DecodeDate()?.Year; return year ?? SDNDate.MaxYear; } },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !Equals(c.New[ColumnDate], c.Old[ColumnDate]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(ColumnDateModifier2, 0, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 14 },
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 41, Transform = FetchSortDate1},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 43, Transform = FetchSortModifier1},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 42, Transform = FetchSortDate2},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 44, Transform = FetchSortModifier2},
                                new TriggerBehavior() { SourceColumn = ColumnDate, DestinationColumn = 45, Transform =
                                    (c, d) => { var year = ((string)d)?.DecodeDate().Year; return year ?? SDNDate.MaxYear; } },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(0, ColumnLinkID, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnLinkID, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Delete,
                            Condition = c => c.Old[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(0, ColumnLinkID, TriggerDataOption.Old), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnLinkID, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Insert,
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(0, ColumnLinkID, TriggerDataOption.New), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnLinkID, DestinationColumn = 24, Transform = (c, d) => c.CurrentDateTime },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbRelationshipMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(0, ColumnLinkID, TriggerDataOption.Current), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnLinkID, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Delete,
                            Condition = c => c.Old[ColumnLinkTableID].ToInt32() == NextDbRelationshipMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(0, ColumnLinkID, TriggerDataOption.Old), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnLinkID, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Insert,
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbRelationshipMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new [] { new Tuple<int, int, TriggerDataOption>(0, ColumnLinkID, TriggerDataOption.New), }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior() { SourceColumn = ColumnLinkID, DestinationColumn = 10, Transform = (c, d) => c.CurrentDateTime },
                            }
                        },
                    };
                // The last six triggers write c.CurrentDateTime to the linked Person or
                // Relationship whenever a fact whose LinkTableID names that table is inserted,
                // updated or deleted. Their transforms ignore the LinkID value passed in. The
                // update versions test only the new LinkTableID, so any edit to such a fact stamps
                // its target, whichever column changed.
                return _triggers;
            }
        }

        /// <summary>
        /// Exposes the private static trigger list through the interface.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers => Triggers;

        /// <summary>
        /// Per-instance cache, unlike the static Link and Triggers caches, so each instance builds
        /// its own array once.
        /// </summary>
        private int[] _rowDataLong2IntComns;
        /// <summary>
        /// Lists the ID, LinkID, LinkTableID, FactTypeID and PlaceID ordinals. MediaLinkedCounts,
        /// SourceLinkedCounts and the four sort columns are also Int but are not included. Callers
        /// receive the cached array itself, so writing into it changes what later calls on this
        /// instance return.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new[] { ColumnId, ColumnLinkID, ColumnLinkTableID, ColumnFactTypeID, ColumnPlaceID, };
            }

            return _rowDataLong2IntComns;
        }
    }
}
