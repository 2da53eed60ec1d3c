/*
 * Describes the Fact table and the changes its rows cause in Person, Relationship and Setting
 * records. A static NextDbTable defines twenty columns, and the Column constants name their
 * positions. The Link array lists related data objects, each with a column number and a LinkRemove
 * action. The Triggers array describes how a fact insert, update or delete copies values into
 * other rows: each trigger has an operation, a condition on the old and new row, a filter that
 * picks target rows, and behaviors that map a fact column, optionally transformed, onto a numbered
 * target column. Both arrays are built on their first read, kept in static fields and reused
 * afterwards.
 */
using System;
using System.Linq;
using VELBELIO.Data.DB;
using TaldaTor.Shared;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Implements both the data object metadata (table, links) and the record metadata (triggers,
    /// column list). The explicit interface members forward to the static Table, Link and Triggers,
    /// so every instance exposes the same shared definitions.
    /// </summary>
    public class NextDbFactMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        #region Private Fields 
        /// <summary>
        /// Backing store for Link. It stays null until the getter first runs, and because it is
        /// static it is then shared by all instances.
        /// </summary>
        static private DbLink[] LinkData;
        /// <summary>
        /// Backing store for Triggers, filled in the same lazy way and likewise shared across
        /// instances.
        /// </summary>
        static private NextDbTrigger[] _triggers;
        #endregion

        #region Columns

        /// <summary>
        /// Positions in TableData.Columns. Each value must equal the index of the matching DbColumn
        /// in the array passed to TableData. LinkID, LinkTableID and FactTypeID, and every trigger
        /// condition and behavior, address row values by these numbers.
        /// </summary>
        public const int ColumnId = 0;
        /// <summary>
        /// LinkID and LinkTableID together point a fact at the record it belongs to. The
        /// updated-date triggers compare LinkTableID with the Person or Relationship table's
        /// LinkTableID, and their filters use column 1, LinkID.
        /// </summary>
        public const int ColumnLinkID = 1;
        public const int ColumnLinkTableID = 2;
        public const int ColumnFactTypeID = 3;
        public const int ColumnPrivate = 4;
        /// <summary>
        /// Preferred must be true for either home person Setting trigger to fire.
        /// </summary>
        public const int ColumnPreferred = 5;
        /// <summary>
        /// Date holds an encoded date string. The Fetch helpers and the year transforms decode it
        /// with DecodeDate.
        /// </summary>
        public const int ColumnDate = 6;
        /// <summary>
        /// The place triggers read PlaceID as a nullable int. A null place therefore compares equal
        /// to another null, and the place-name transforms return null for it.
        /// </summary>
        public const int ColumnPlaceID = 7;
        /// <summary>
        /// Text carries the value copied by the name, sex and home person triggers. The home person
        /// sex transform converts it to an int before mapping it.
        /// </summary>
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
        public const int ColumnSyncVersion = 18;
        /// <summary>
        /// UID is the last column, and besides ID it is the only column declared with AllowDBNull
        /// set to false.
        /// </summary>
        public const int ColumnUID = 19;

        #endregion

        #region Public Properties 
        /// <summary>
        /// Lists the data objects whose records refer to facts. Each DbLink gives a data object, a
        /// column number in it and a LinkRemove action.
        /// </summary>
        static public DbLink[] Link
        {
            get
            {
                // The null check means the array is created once. Every later call returns the
                // same instance, so callers share it and its elements.
                if (LinkData == null)
                {
                    // MediaLink, SourceLink and Note use column 1 with CascadeDelete. The five
                    // Person entries, columns 9, 13, 17, 3 and 5, use Skip. These Person columns
                    // are the same ones the fact-to-person triggers below filter on.
                    LinkData = new DbLink[]
                    {
                        new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.CascadeDelete),
                        new DbLink(NextDbUtil.SourceLink, 1, LinkRemove.CascadeDelete),
                        new DbLink(NextDbUtil.Note, 1, LinkRemove.CascadeDelete),
                        new DbLink(NextDbUtil.Person, 9, LinkRemove.Skip),
                        new DbLink(NextDbUtil.Person, 13, LinkRemove.Skip),
                        new DbLink(NextDbUtil.Person, 17, LinkRemove.Skip),
                        new DbLink(NextDbUtil.Person, 3, LinkRemove.Skip),
                        new DbLink(NextDbUtil.Person, 5, LinkRemove.Skip),
                    };
                }
                return LinkData;
            }
        }
        /// <summary>
        /// Exposes the static table definition; the instance column properties and the explicit
        /// interface members read this same object.
        /// </summary>
        static public DbTable Table { get { return TableData; } }

        /// <summary>
        /// Column objects looked up by the position constants, so callers can use the column
        /// definitions without indexing the array themselves.
        /// </summary>
        public DbColumn LinkID => TableData.Columns[ColumnLinkID];
        public DbColumn LinkTableID => TableData.Columns[ColumnLinkTableID];
        public DbColumn FactTypeID => TableData.Columns[ColumnFactTypeID];

        /// <summary>
        /// Explicit interface members forward to the static definitions, so the type works through
        /// IDbDataObjectMetaData without an instance-specific table.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }
        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return Link; }
        }
        #endregion

        /// <summary>
        /// Transform for the start sort key. It casts the raw Date value to string, decodes it,
        /// validates it, and returns the SortDate of Item1 of the validation result. The trigger
        /// context c is not used.
        /// </summary>
        private static object FetchSortDate1(NextDbTriggerContext c, object d)
        {
            return ((string)d).DecodeDate().Validate().Item1.SortDate;
        }
        /// <summary>
        /// Follows the same decode and validate path as FetchSortDate1 but returns SortModifier, so
        /// the start sort key and its modifier come from the same decoded value.
        /// </summary>
        private static object FetchSortModifier1(NextDbTriggerContext c, object d)
        {
            return ((string)d).DecodeDate().Validate().Item1.SortModifier;
        }
        /// <summary>
        /// Transform for the end sort key. Only a decoded DateRange has an End, so for any other
        /// decoded date the as-cast gives null and the method returns null. A single date yields
        /// null, while a range yields End.SortDate. Unlike the start helpers, this one skips
        /// Validate.
        /// </summary>
        private static object FetchSortDate2(NextDbTriggerContext c, object d)
        {
            var r = (((string)d).DecodeDate()) as DateRange;
            return r?.End.SortDate;
        }
        /// <summary>
        /// End-modifier counterpart of FetchSortDate2; it also returns null for anything that is
        /// not a DateRange.
        /// </summary>
        private static object FetchSortModifier2(NextDbTriggerContext c, object d)
        {
            var r = (((string)d).DecodeDate()) as DateRange;
            return r?.End.SortModifier;
        }

        /// <summary>
        /// Trigger definitions exposed through IDbRecordMetaData.Triggers. Each entry pairs a
        /// target data object and an operation with a Condition on the fact's Old and New values.
        /// Its Filter holds criteria tuples: a target column number, a fact column number or a
        /// literal, and which row version to read. Its Behaviors copy a fact column to a numbered
        /// target column, through Transform when one is set.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                // Built lazily like Link. Array order is declaration order: person field triggers,
                // then updated-date triggers, then the two Setting triggers.
                if (_triggers == null)
                {
                    _triggers = new NextDbTrigger[]
                    {
                        #region Name fact updated - update the name of person
                        new NextDbTrigger()
                        {
                            // Fires on a fact update only when Text changed; object.Equals treats
                            // two nulls as equal, so a null-to-null update does nothing. The
                            // filter tuple pairs Person column 3, one of the Person columns in
                            // Link, with this fact's column 0 (its ID), read from the current row.
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !object.Equals(c.New[ColumnText], c.Old[ColumnText]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(3, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // Each behavior decodes Text afresh with PersonName.Decode and
                                    // takes one part. Family name, given name, suffix, full name
                                    // and reversed full name go to Person columns 27, 26, 28, 29
                                    // and 30.
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 27,
                                    Transform = (c,d) => PersonName.Decode((string)d).FamilyName 
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 26,
                                    Transform = (c,d) => PersonName.Decode((string)d).GivenName 
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 28,
                                    Transform = (c,d) => PersonName.Decode((string)d).NameSuffix
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 29,
                                    Transform = (c,d) => PersonName.Decode((string)d).FullName
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 30,
                                    Transform = (c,d) => PersonName.Decode((string)d).FullNameReversed
                                }
                            }
                        },
                        #endregion
                        #region Sex fact updated - update the sex of person
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !object.Equals(c.New[ColumnText], c.Old[ColumnText]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(5, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // Unlike the name behaviors, this one sets no Transform, so
                                    // Text maps onto Person column 4 with no conversion defined
                                    // here. This trigger's filter uses Person column 5.
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 4,
                                }
                            }
                        },
                        #endregion
                        #region Birth fact updated - update the birth place of person
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPlaceID].ToNInt32() != c.Old[ColumnPlaceID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(9, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                               new TriggerBehavior
                                {
                                    // The Condition compares PlaceID as nullable ints, so a change
                                    // from null to a place, or between two places, fires it. The
                                    // filter uses Person column 9. This behavior copies the raw
                                    // PlaceID to Person column 8.
                                    SourceColumn = ColumnPlaceID,
                                    DestinationColumn = 8
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnPlaceID,
                                    DestinationColumn = 7,
                                    Transform = (c,d) =>
                                    {
                                        // The place name is fetched through DbPlaceManager only
                                        // when PlaceID is not null. A cleared place writes null to
                                        // Person column 7 without calling Get.
                                        if(d != null)
                                        return ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbPlaceManager.Get(d.ToInt32()).Name;
                                        return null;
                                    }
                                },
                            }
                        },
                        #endregion
                        #region Death fact updated - update the death place of person
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPlaceID].ToNInt32() != c.Old[ColumnPlaceID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(13, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                               new TriggerBehavior
                                {
                                    // Same shape as the birth place trigger, but filtered on
                                    // Person column 13: the place ID goes to column 12 and the
                                    // place name to column 11.
                                    SourceColumn = ColumnPlaceID,
                                    DestinationColumn = 12
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnPlaceID,
                                    DestinationColumn = 11,
                                    Transform = (c,d) =>
                                    {
                                        // Same null check as the birth place transform: a missing
                                        // place skips the lookup and writes null to column 11.
                                        if(d != null)
                                        return ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbPlaceManager.Get(d.ToInt32()).Name;
                                        return null;
                                    }
                                },
                            }
                        },
                        #endregion
#region Baptism fact updated - update the baptism place of person
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPlaceID].ToNInt32() != c.Old[ColumnPlaceID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(17, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                               new TriggerBehavior
                                {
                                    // Filtered on Person column 17: the place ID goes to column 16
                                    // and its name to column 15.
                                    SourceColumn = ColumnPlaceID,
                                    DestinationColumn = 16
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnPlaceID,
                                    DestinationColumn = 15,
                                    Transform = (c,d) =>
                                    {
                                        // A null PlaceID again skips the DbPlaceManager lookup and
                                        // yields null.
                                        if(d != null)
                                        return ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbPlaceManager.Get(d.ToInt32()).Name;
                                        return null;
                                    }
                                },
                            }
                        },
#endregion

                        #region Birth fact updated - update the birth date of person
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !object.Equals(c.New[ColumnDate], c.Old[ColumnDate]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(9, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                               new TriggerBehavior
                                {
                                    // Date-change trigger filtered on Person column 9, the same
                                    // filter as the birth place trigger. The raw Date string goes
                                    // to Person column 6. Start sort date, start modifier, end
                                    // sort date and end modifier go to columns 31, 33, 32 and 34.
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 6,
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 31,
                                    Transform = FetchSortDate1
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 33,
                                    Transform =FetchSortModifier1,
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 32,
                                    Transform =FetchSortDate2
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 34,
                                    Transform = FetchSortModifier2
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 35,
                                    Transform = (c,d) =>
                                    {
                                        // Year for Person column 35. A null Date gives
                                        // SDNDate.MaxYear; otherwise the decoded date's Year is
                                        // used. A fact with no date therefore stores MaxYear
                                        // rather than null.
                                        string dd = (string)d;
                                        return dd?.DecodeDate().Year ?? SDNDate.MaxYear;
                                    }
                                },
                            }
                        },
                        #endregion
                        #region Death fact updated - update the death date of person

                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !object.Equals(c.New[ColumnDate], c.Old[ColumnDate]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(13, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                               new TriggerBehavior
                                {
                                    // Filtered on Person column 13. The Date string goes to column
                                    // 10, and the sort values go to 36, 38, 37 and 39 in the same
                                    // order as the birth date trigger.
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 10,
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 36,
                                    Transform = FetchSortDate1
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 38,
                                    Transform = FetchSortModifier1,
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 37,
                                    Transform = FetchSortDate2
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 39,
                                    Transform = FetchSortModifier2
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 40,
                                    Transform = (c,d) =>
                                    {
                                        // Year for column 40. Here the null-conditional after
                                        // DecodeDate also maps a null decode result to
                                        // SDNDate.MaxYear, not only a null Date.
                                        string dd = (string)d;
                                        return dd?.DecodeDate()?.Year ?? SDNDate.MaxYear;
                                    }
                                }
                            }
                        },
                        #endregion
                        #region Baptism fact updated - update the baptism date of person

                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = c => !object.Equals(c.New[ColumnDate], c.Old[ColumnDate]),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(17, 0, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                               new TriggerBehavior
                                {
                                    // Filtered on Person column 17. Date goes to column 14 and the
                                    // sort values to 41, 43, 42 and 44.
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 14,
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 41,
                                    Transform = FetchSortDate1
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 43,
                                    Transform = FetchSortModifier1,
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 42,
                                    Transform = FetchSortDate2
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 44,
                                    Transform = FetchSortModifier2
                                },
                                new TriggerBehavior
                                {
                                    SourceColumn = ColumnDate,
                                    DestinationColumn = 45,
                                    Transform = (c,d) =>
                                    {
                                        // Year for column 45, with the same null Date fallback to
                                        // MaxYear as the birth year transform.
                                        string dd = (string)d;
                                        return dd?.DecodeDate().Year ?? SDNDate.MaxYear;
                                    }
                                }
                            }
                        },
                        #endregion
                        #region Person fact changed - set date updated to current date and time
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update, 
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(ColumnId, 1, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // Any fact update whose LinkTableID equals the Person table's
                                    // LinkTableID stamps Person column 24 with c.CurrentDateTime.
                                    // The filter matches Person column 0 against this fact's
                                    // LinkID (column 1). SourceColumn is named, but the transform
                                    // ignores d and uses only the context time.
                                    SourceColumn = ColumnLinkID,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime,
                                },
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Delete,
                            Condition = c => c.Old[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(ColumnId, 1, TriggerDataOption.Old),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // Delete counterpart. The Condition reads Old and the filter
                                    // uses TriggerDataOption.Old, because a deleted fact is
                                    // described by its previous values.
                                    SourceColumn = ColumnLinkID,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime,
                                },

                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Insert,
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(ColumnId, 1, TriggerDataOption.New),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // Insert counterpart. Condition and filter read the New
                                    // values, so adding a fact to a person also refreshes column
                                    // 24.
                                    SourceColumn = ColumnLinkID,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime,
                                },
                            }
                        },
                        #endregion
                        #region Fact Updated for relationship - set date updated to current date and time

                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbRelationshipMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(ColumnId, 1, TriggerDataOption.Current),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // Relationship version of the same stamp. When LinkTableID
                                    // matches the Relationship table, the relationship whose
                                    // column 0 equals the fact's LinkID has column 10 set to the
                                    // context time.
                                    SourceColumn = ColumnLinkID,
                                    DestinationColumn = 10,
                                    Transform = (c,d) => c.CurrentDateTime,
                                }
                            }
                        },
                        #endregion
                        #region Fact Deleted for relationship - set date updated to current date and time
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Delete,
                            Condition = c => c.Old[ColumnLinkTableID].ToInt32() == NextDbRelationshipMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(ColumnId, 1, TriggerDataOption.Old),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // On delete, the Old LinkTableID and the Old-row filter
                                    // identify the relationship that lost the fact.
                                    SourceColumn = ColumnLinkID,
                                    DestinationColumn = 10,
                                    Transform = (c,d) => c.CurrentDateTime,
                                }
                            }
                        },
                        #endregion
                        #region Fact Inserted for relationship - set date updated to current date and time
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Insert,
                            Condition = c => c.New[ColumnLinkTableID].ToInt32() == NextDbRelationshipMetaData.Table.LinkTableID,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(ColumnId, 1, TriggerDataOption.New),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // On insert, the New row supplies both the condition value and
                                    // the filter value.
                                    SourceColumn = ColumnLinkID,
                                    DestinationColumn = 10,
                                    Transform = (c,d) => c.CurrentDateTime,
                                }
                            }
                        },
                        #endregion
                        #region Fact Updated for Home Person in Setting
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Setting,
                            Operation = TriggerOperation.Update, 
                            Condition = (c) =>
                            {
                                // All four tests must hold: fact type 48, linked to the Person
                                // table, marked Preferred, and LinkID equal to the home person
                                // held by DbSettingsManager. Every value is read from New, so only
                                // the updated row decides. The filter selects the Setting row
                                // whose column 1 equals the literal HomePersonSex.
                                return c.New[ColumnFactTypeID].ToInt32() == 48 &&
                                        c.New[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID && 
                                        c.New[ColumnPreferred].ToBool() &&
                                        c.New[ColumnLinkID].ToInt32() == ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbSettingsManager.HomePerson;
                            },
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(1, "HomePersonSex", TriggerDataOption.LiteralObject),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // The transform ignores d and reads Text from c.New directly;
                                    // the result goes to Setting column 2.
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 2,
                                    Transform = (c,d) =>
                                    {
                                        // Null is checked before ToInt32 is called and yields U.
                                        if(c.New[ColumnText] == null) return "U";
                                        // Text is converted to an int: 1 gives F, 0 gives M, and
                                        // any other number falls through to U. A Text of 2, for
                                        // example, produces U.
                                        switch(c.New[ColumnText].ToInt32())
                                        {
                                            case 1: return "F";
                                            case 0: return "M";
                                        }
                                        return "U";
                                    }
                                }
                            }
                        },
                        #endregion
                        #region Fact Updated for Home Person in Setting
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Setting,
                            Operation = TriggerOperation.Update, 
                            Condition = c => c.New[ColumnFactTypeID].ToInt32() == 1 &&
                                        c.New[ColumnLinkTableID].ToInt32() == NextDbPersonMetaData.Table.LinkTableID && 
                                        c.New[ColumnPreferred].ToBool() &&
                                        c.New[ColumnLinkID].ToInt32() == ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbSettingsManager.HomePerson,
                            
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    Tuple.Create<int, object, TriggerDataOption>(1, "HomePersonName", TriggerDataOption.LiteralObject),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior
                                {
                                    // Same home person test with fact type 1. The Setting row
                                    // selected by the literal HomePersonName receives the fact's
                                    // Text in column 2, with no transform.
                                    SourceColumn = ColumnText,
                                    DestinationColumn = 2
                                }
                            }
                        },

                        #endregion
                    };
                    
                }

                // Returns the cached array; every read after the first skips construction.
                return _triggers;
            }
        }
        /// <summary>
        /// Explicit implementation that hands the static trigger array to the interface, so every
        /// metadata instance reports the same array.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get
            {
                return Triggers;
            }
        }
        /// <summary>
        /// Returns the positions of ID, LinkID, LinkTableID, FactTypeID and PlaceID. The other Int
        /// columns, such as the linked counts, sort values and SyncVersion, are not listed.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            // Unlike Link and Triggers, this cache is an instance field, so each instance builds
            // its own array on its first call and returns it afterwards.
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[]
                {
                    ColumnId,
                    ColumnLinkID,
                    ColumnLinkTableID,
                    ColumnFactTypeID,
                    ColumnPlaceID,
                };
            }
            return _rowDataLong2IntComns;
        }
        /// <summary>
        /// Per-instance cache for Compatibility_GetLongToIntColumns; it is null until the first
        /// call.
        /// </summary>
        private int[] _rowDataLong2IntComns;

        #region Private Data And Functions 
        /// <summary>
        /// Table named Fact/Facts with twenty columns in the order the Column constants expect.
        /// Inserting or reordering entries would shift the constants' meaning, the trigger column
        /// numbers and the compatibility list. ID and UID disallow nulls, and ID, PlaceID and
        /// UpdateDate are indexed. Date and Status hold up to 255 characters and Text up to 1001.
        /// </summary>
        static NextDbTable TableData = new NextDbTable("Fact", "Facts", 
            new DbColumn[]
            {
                new DbColumn("ID", ColumnType.Int, 0, IndexType.Index, LoadType.Default) { AllowDBNull = false},
                new DbColumn("LinkID", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("LinkTableID", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("FactTypeID", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("Private", ColumnType.Boolean, 0, IndexType.None, LoadType.Default),
                new DbColumn("Preferred", ColumnType.Boolean, 0, IndexType.None, LoadType.Default),
                new DbColumn("Date", ColumnType.VarChar, 255, IndexType.None, LoadType.Default),
                new DbColumn("PlaceID", ColumnType.Int, 0, IndexType.Index, LoadType.Default),
                new DbColumn("Text", ColumnType.VarChar, 1001, IndexType.None, LoadType.Default),
                new DbColumn("MediaLinkedCounts", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("SourceLinkedCounts", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Default),
                new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Index, LoadType.Default),
                new DbColumn("Status", ColumnType.VarChar, 255, IndexType.None, LoadType.Default),
                new DbColumn("DateSort1", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("DateSort2", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("DateModifier1", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("DateModifier2", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                new DbColumn("SyncVersion", ColumnType.Int, 0, IndexType.None, LoadType.Default),
                 new DbColumn("UID", ColumnType.VarChar, 0, IndexType.None, LoadType.Default){ AllowDBNull = false}
            });
        #endregion
    }
}
