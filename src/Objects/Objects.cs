/*
 * Defines the Place record and its table metadata. NextDbPlace reads and writes its name fields
 * through the data object, trimming input, and asks its manager and the fact manager for counts
 * and related facts. NextDbPlaceMetaData holds one static, lazily built set of links with the
 * SetNull rule on the fact and person place columns, and a set of update triggers. On a name
 * change, those triggers copy the place name into person place text columns and stamp the fact
 * update date. Every place shares the static MetaData instance returned by GetMetaData.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{


    /// <summary>
    /// Wraps a place row. The IDbPlaceManager passed in also serves as DbDataManager, so saves and
    /// removals go through it.
    /// </summary>
    public class NextDbPlace : NextDbUpdateCreateSyncRecord, IDbPlace, IComparable
    {
        public const string ColumnTitleId = "ID";
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleDisplayName = "DisplayName";
        public const string ColumnTitleUID = "UID";

        private IDbPlaceManager _manager;

        /// <summary>
        /// One static metadata instance for every place, so its cached long-to-int column array is
        /// built only once.
        /// </summary>
        public static NextDbPlaceMetaData MetaData = new NextDbPlaceMetaData();

        public NextDbPlace(IDataObject placeObj, IDbPlaceManager manager)
            : base(placeObj)
        {
            this._manager = manager;
        }
        
        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager
        {
            get { return this._manager; }
        }
        #region Interface IDbPlace impl

        string IDbPlace.Name
        {
            // A missing name reads as an empty string, never as null.
            get { return (string)this.DataObject[ColumnTitleName] ?? string.Empty; }
            // Null is stored as an empty string, and surrounding whitespace is removed; for
            // example, "  Paris " is stored as "Paris".
            set { this.DataObject[ColumnTitleName] = ((value ?? string.Empty).Trim()); }
        }
        string IDbPlace.DisplayName
        {
            get { return (string)this.DataObject[ColumnTitleDisplayName] ?? string.Empty; }
            set { this.DataObject[ColumnTitleDisplayName] = ((value ?? string.Empty).Trim()); }
        }
        IList<IDbFact> IDbPlace.Facts
        {
            // Looked up on each access through the database's fact manager; nothing is cached
            // here.
            get { return this.DbDataManager.NextDB.DbFactManager.GetFacts(this); }
        }

        #endregion

        #region Interface IDbBasePlace impl

        int IDbPlace.ReferenceCount
        {
            // Computed by the manager on each read.
            get { return this._manager.PlaceReferenceCount(this); }
        }

        IList<IDbFact> IDbPlace.ReferencingFacts
        {
            get
            {
                // Uses GetAssociatedFacts, whereas Facts uses GetFacts.
                return this._manager.NextDB.DbFactManager.GetAssociatedFacts(this);
            }
        }

        #endregion

        #region Interface IComparable impl

        int IComparable.CompareTo(object obj)
        {
            IDbPlace place = obj as IDbPlace;
            // Ordering is the culture-sensitive comparison of both objects' ToString text. Null,
            // or any object that is not an IDbPlace, falls through to the ArgumentException.
            if (place != null)
                return ToString().CompareTo(place.ToString());
            System.Text.StringBuilder errMsg = new System.Text.StringBuilder();
            errMsg.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(errMsg.ToString());
        }

        #endregion


    }

    /// <summary>
    /// Table layout corresponding to <see cref="NextDbPlace"/>
    /// </summary>
    public class NextDbPlaceMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        /// <summary>
        /// Indexes into the Place columns, in the order the table lists them.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnDisplayName = 2;
        public const int ColumnCreateDate = 3;
        public const int ColumnUpdateDate = 4;
        public const int ColumnSyncVersion = 5;
        public const int ColumnUID = 6;
        #region Table definition

        /// <summary>
        /// Name is declared Unique with length 475, and ID and UID disallow nulls.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            "Place",
            "Places",
            new DbColumn("ID", ColumnType.Int32, 0, IndexType.Unique, LoadType.EAGER) { AllowDBNull = false },
            new DbColumn("Name", ColumnType.String, 475, IndexType.Unique, LoadType.EAGER),
            new DbColumn("DisplayName", ColumnType.String, 512, IndexType.None, LoadType.EAGER),
            new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Unique, LoadType.EAGER),
            new DbColumn("SyncVersion", ColumnType.Int32, 0, IndexType.None, LoadType.EAGER),
            new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.EAGER) { AllowDBNull = false }
        );

        public static DbTable Table
        {
            get { return TableData; }
        }
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }
        #endregion
        #region Link definition

        /// <summary>
        /// Built on the first use of Link and shared by all instances.
        /// </summary>
        private static DbLink[] LinkData;

        public static DbLink[] Link
        {
            get
            {
                if (LinkData == null)
                {
                    // Four links, each using LinkRemove.SetNull: the fact place column and the
                    // person birth, marriage and death place columns.
                    LinkData = new DbLink[] { 
                        new DbLink(NextDbUtil.Fact, NextDbFactMetaData.ColumnPlaceID, LinkRemove.SetNull),
                        new DbLink(NextDbUtil.Person, NextDbPersonMetaData.ColumnBirthPlaceID, LinkRemove.SetNull),
                        new DbLink(NextDbUtil.Person, NextDbPersonMetaData.ColumnMarriagePlaceID, LinkRemove.SetNull),
                        new DbLink(NextDbUtil.Person, NextDbPersonMetaData.ColumnDeathPlaceID, LinkRemove.SetNull)
                    };
                }
                return LinkData;
            }
        }
        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return Link; }
        }
        #endregion
        #region Trigger definitions

        /// <summary>
        /// Built on the first use of Triggers and shared by all instances. PerformTriggers on a
        /// place runs those whose Operation matches the context.
        /// </summary>
        private static NextDbTrigger[] _triggers;

        public static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new NextDbTrigger[]
                    {
                    new NextDbTrigger
                            {
                                // Each of the first three triggers covers one person place column.
                                // On update it filters on that Person column, runs only when the
                                // name has changed, and copies the place Name into the matching
                                // person place text column.
                                Operation = TriggerOperation.Update,
                                DataObject = NextDbUtil.Person,
                                Filter = new TriggerFilter
                                {
                                    Criteria =
                                        new[]
                                        {
                                            new Tuple<int, object, TriggerDataOption>(
                                                NextDbPersonMetaData.ColumnBirthPlaceID, 0, TriggerDataOption.Current)
                                        }
                                },
                                Condition = c => !c.Old[ColumnName].Equals((string) c.New[ColumnName]),
                                Behaviors =
                                    new[]
                                    {
                                        new TriggerBehavior
                                        {
                                            // Condition example: an old Name of "Paris" and a new
                                            // one of "Lyon" make Equals false, so the condition
                                            // holds and Name is copied into BirthPlace. An
                                            // unchanged name skips the copy.
                                            SourceColumn = ColumnName,
                                            DestinationColumn = NextDbPersonMetaData.ColumnBirthPlace
                                        }
                                    }
                            },
                    new NextDbTrigger
                            {
                                Operation = TriggerOperation.Update,
                                DataObject = NextDbUtil.Person,
                                Filter = new TriggerFilter
                                {
                                    Criteria =
                                        new[]
                                        {
                                            new Tuple<int, object, TriggerDataOption>(
                                                NextDbPersonMetaData.ColumnMarriagePlaceID, 0, TriggerDataOption.Current)
                                        }
                                },
                                Condition = c => !c.Old[ColumnName].Equals((string)c.New[ColumnName]),
                                Behaviors =
                                    new[]
                                    {
                                        new TriggerBehavior
                                        {
                                            // Same pattern for the person marriage place column.
                                            SourceColumn = ColumnName,
                                            DestinationColumn = NextDbPersonMetaData.ColumnMarriagePlace
                                        }
                                    }
                            },
                    new NextDbTrigger
                            {
                                Operation = TriggerOperation.Update,
                                DataObject = NextDbUtil.Person,
                                Filter = new TriggerFilter
                                {
                                    Criteria =
                                        new[]
                                        {
                                            new Tuple<int, object, TriggerDataOption>(
                                                NextDbPersonMetaData.ColumnDeathPlaceID, 0, TriggerDataOption.Current)
                                        }
                                },
                                Condition = c => !c.Old[ColumnName].Equals((string) c.New[ColumnName]),
                                Behaviors =
                                    new[]
                                    {
                                        new TriggerBehavior
                                        {
                                            // Same pattern for the person death place column.
                                            SourceColumn = ColumnName,
                                            DestinationColumn = NextDbPersonMetaData.ColumnDeathPlace
                                        }
                                    }
                            },
                    new NextDbTrigger
                            {
                                Operation = TriggerOperation.Update,
                                DataObject = NextDbUtil.Fact,
                                Filter = new TriggerFilter
                                {
                                    Criteria =
                                        new[]
                                        {
                                            new Tuple<int, object, TriggerDataOption>(
                                                NextDbFactMetaData.ColumnPlaceID, 0, TriggerDataOption.Current)
                                        }
                                },
                                Condition = c => !c.Old[ColumnName].Equals((string) c.New[ColumnName]),
                                Behaviors =
                                    new[]
                                    {
                                        new TriggerBehavior
                                        {
                                            // Nothing is copied from the place here. Transform
                                            // ignores the source value and writes the context's
                                            // CurrentDateTime into the fact UpdateDate for facts
                                            // matched by the PlaceID filter.
                                            SourceColumn = ColumnId,
                                            DestinationColumn = NextDbFactMetaData.ColumnUpdateDate,
                                            Transform = (c, d) => c.CurrentDateTime
                                        }
                                    }
                            }
                    };
                }
                return _triggers;
            }
        }
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers; }
        }
        #endregion
        #region Compatibility

        int[] _rowDataLong2IntComns;
        public int[] Compatibility_GetLongToIntColumns()
        {
            // Cached per instance; because NextDbPlace uses one static MetaData, this array is
            // created once for all places.
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new[] { ColumnId });
        }
        #endregion
    }
}
