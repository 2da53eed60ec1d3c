/*
 * Wraps one place row held in an IDataObject and describes the schema shared by all place rows.
 * NextDbPlace reads and writes named columns of its data object, null-guarding and trimming the
 * two name strings, and reaches facts and reference counts through its manager and the manager's
 * NextDB. NextDbPlaceMetaData supplies the table layout, the links and the update triggers, built
 * once in statics; the base record class asks for them through GetMetaData. The column position
 * constants in the metadata class must stay in step with the order of the DbColumn array and with
 * the ColumnTitle names in NextDbPlace.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbPlace : NextDbRecord, IDbPlace, IComparable
    {
        /// <summary>
        /// Also returned as DbDataManager, so the base class saves and removes this place through
        /// this same manager.
        /// </summary>
        private IDbPlaceManager _manager;

        /// <summary>
        /// Each title is also the name of the DbColumn at the matching position in
        /// NextDbPlaceMetaData, and the properties below read and write the data object by these
        /// keys.
        /// </summary>
        public const string ColumnTitleId = "ID";
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleDisplayName = "DisplayName";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";
        public const string ColumnTitleUID = "UID";
        /// <summary>
        /// One shared instance for every place; GetMetaData hands it to the base class, so its
        /// lazily built caches are created once for all places.
        /// </summary>
        public static NextDbPlaceMetaData MetaData = new NextDbPlaceMetaData();

        #region creation and fields

        /// <summary>
        /// Throws VelbelioDbException through the base constructor when placeObj is null; the manager is
        /// kept as given.
        /// </summary>
        public NextDbPlace(IDataObject placeObj, IDbPlaceManager manager)
            : base(placeObj)
        {
            _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData() {
            return MetaData;
        }

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        public override DateTime CreateDate
        {
            // The cast unboxes, so a null or non-DateTime stored value throws instead of giving a
            // default date.
            get { return (DateTime) DataObject[ColumnTitleCreateDate]; }
            set
            {
                DataObject[ColumnTitleCreateDate] = value;
            }

        }
        public override DateTime UpdateDate
        {
            get { return (DateTime) DataObject[ColumnTitleUpdateDate]; }
            set
            {
                DataObject[ColumnTitleUpdateDate] = value;
            }
        }

        #endregion

        #region properties
        string IDbPlace.Name
        {
            get
            {
                // A null stored name is read as an empty string, so callers never see null here.
                return (string)DataObject[ColumnTitleName] ?? string.Empty;
            }
            set
            {
                // Null is stored as empty and other values are trimmed, for example " Main Street
                // " is stored as "Main Street".
                DataObject[ColumnTitleName] = value == null ? string.Empty : value.Trim();
            }
        }
        string IDbPlace.DisplayName
        {
            get
            {
                return (string)DataObject[ColumnTitleDisplayName] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleDisplayName] = value == null ? string.Empty : value.Trim();
            }
        }

        IList<IDbFact> IDbPlace.Facts
        {
            get
            {
                // Reaches the fact manager through the manager's NextDB cast to
                // IDbManagersProvider, passing this place as IDbDataObject; the cast throws
                // InvalidCastException if NextDB does not implement that interface.
                return ((IDbManagersProvider)DbDataManager.NextDB).DbFactManager.GetFacts((IDbDataObject)this);
            }
        }
        int IDbPlace.ReferenceCount
        {
            // Counting is left to the place manager; nothing is cached, so each read asks again.
            get { return _manager.PlaceReferenceCount(this); }
        }
        IList<IDbFact> IDbPlace.ReferencingFacts
        {
            get
            {
                // Same route to the fact manager as Facts, but calls GetAssociatedFacts with this
                // place typed as IDbPlace.
                return ((IDbManagersProvider)_manager.NextDB).DbFactManager.GetAssociatedFacts((IDbPlace)this);
            }
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders places by comparing this place's ToString, the row serialized to XML by
        /// NextDbRecord, with rhs.ToString() under the current culture's string comparison, so each
        /// comparison builds XML text. A null argument or any object that is not an IDbPlace throws
        /// ArgumentException naming this type.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            var rhs = obj as IDbPlace;
            if (rhs != null)
            {
                return ToString().CompareTo(rhs.ToString());
            }
            // else throw
            var str = new System.Text.StringBuilder();
            str.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(str.ToString());
        }

        #endregion
    }

    public class NextDbPlaceMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// These positions must match the order of the DbColumn array below and the key order of
        /// the data objects, because the base record turns a position into a key with KeyForIndex.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnDisplayName = 2;
        public const int ColumnCreateDate = 3;
        public const int ColumnUpdateDate = 4;
        public const int ColumnUID = 5;
        /// <summary>
        /// Built on first read of Link and then reused.
        /// </summary>
        private static DbLink[] LinkData;
        public static DbLink[] Link {
            get {
                if (LinkData == null) {
                    // The Person numbers 8, 12 and 16 and the Fact number 7 reappear as filter
                    // columns of the triggers below; every link here uses SetNull on removal.
                    LinkData =
                        new DbLink[] {
                            new DbLink(NextDbUtil.Fact, 7, LinkRemove.SetNull), 
                            new DbLink(NextDbUtil.Person, 8, LinkRemove.SetNull),
                            new DbLink(NextDbUtil.Person, 12, LinkRemove.SetNull), 
                            new DbLink(NextDbUtil.Person, 16, LinkRemove.SetNull),
                        };
                }
                return LinkData;
            }

        }

        /// <summary>
        /// All columns use LoadType.Load; Name and UpdateDate are marked PrimaryIndex alongside ID,
        /// and only ID and UID reject DB nulls.
        /// </summary>
        private static NextDbTable TableData =
            new NextDbTable(
                "Place", "Places",
                new DbColumn[]
                    {
                        new DbColumn(NextDbPlace.ColumnTitleId, ColumnType.Int, 0, IndexType.PrimaryIndex, LoadType.Load) {AllowDBNull = false}, // 0
                        new DbColumn(NextDbPlace.ColumnTitleName, ColumnType.StringLimited, 475, IndexType.PrimaryIndex, LoadType.Load), // 1
                        new DbColumn(NextDbPlace.ColumnTitleDisplayName, ColumnType.StringLimited, 512, IndexType.Index, LoadType.Load), // 2
                        new DbColumn(NextDbPlace.ColumnTitleCreateDate, ColumnType.DateTime, 0, IndexType.Index, LoadType.Load), // 3
                        new DbColumn(NextDbPlace.ColumnTitleUpdateDate, ColumnType.DateTime, 0, IndexType.PrimaryIndex, LoadType.Load), // 4
                        new DbColumn(NextDbPlace.ColumnTitleUID, ColumnType.StringLimited, 0, IndexType.Index, LoadType.Load) // 5
                            {AllowDBNull = false},
                    }
                );

        public static DbTable Table
        {
            get { return TableData; }
        }
        DbTable IDbDataObjectMetaData.Table {
            get { return TableData; }
        }

        DbLink[] IDbDataObjectMetaData.Link {
            get { return Link; }
        }

        private static NextDbTrigger[] _triggers = null;
        /// <summary>
        /// Built once on first read. Four update triggers, each with a condition true only when
        /// this place's Name differs by Equals between the old and new rows. Three target
        /// NextDbUtil.Person, pairing filter column 8, 12 or 16 with this record's ColumnId, and
        /// copy Name into destination column 7, 11 or 15. The fourth targets NextDbUtil.Fact by
        /// column 7 and writes the context's CurrentDateTime into column 12, whatever the ID source
        /// value is.
        /// </summary>
        public static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new[] 
					{
						new NextDbTrigger
                        {
                            Operation = TriggerOperation.Update, DataObject = NextDbUtil.Person, 
                            Condition = (c) => { return !c.Old[ColumnName].Equals(c.New[ColumnName]); }, 
                            Filter = new TriggerFilter { Criteria = new [] { Tuple.Create(8,    ColumnId, TriggerDataOption.Current) } },
                            Behaviors = new [] { new TriggerBehavior { SourceColumn = ColumnName, DestinationColumn = 7 } }
                        },
						new NextDbTrigger
                        {
                            Operation = TriggerOperation.Update, DataObject = NextDbUtil.Person, 
                            Condition = (c) => { return !c.Old[ColumnName].Equals(c.New[ColumnName]); }, 
                            Filter = new TriggerFilter { Criteria = new [] { Tuple.Create(12,    ColumnId, TriggerDataOption.Current) } },
                            Behaviors = new [] { new TriggerBehavior { SourceColumn = ColumnName, DestinationColumn = 11 } }
                        },
						new NextDbTrigger
                        {
                            Operation = TriggerOperation.Update, DataObject = NextDbUtil.Person, 
                            Condition = (c) => { return !c.Old[ColumnName].Equals(c.New[ColumnName]); }, 
                            Filter = new TriggerFilter { Criteria = new [] { Tuple.Create(16,    ColumnId, TriggerDataOption.Current) } },
                            Behaviors = new [] { new TriggerBehavior { SourceColumn = ColumnName, DestinationColumn = 15 } }
                        },
                        new NextDbTrigger
                        {
                            Operation = TriggerOperation.Update, DataObject = NextDbUtil.Fact, 
                            Condition = (c) => { return !c.Old[ColumnName].Equals(c.New[ColumnName]); }, 
                            Filter = new TriggerFilter { Criteria = new [] { Tuple.Create(7,    ColumnId, TriggerDataOption.Current) } },
                            Behaviors = new [] { new TriggerBehavior { SourceColumn = ColumnId, DestinationColumn = 12, Transform = (c, d) => { return c.CurrentDateTime; } } }
                        }
                    };
                }
                return _triggers;
            }
        }
        NextDbTrigger[] IDbRecordMetaData.Triggers {
            get { return Triggers; }
        }


        /// <summary>
        /// An instance field, but NextDbPlace only uses the single static MetaData instance, so the
        /// array is filled once.
        /// </summary>
        int[] _rowDataLong2IntComns;

        /// <summary>
        /// Lists the positions PrepareDataBeforeGet narrows from long to int when a place's Data
        /// array is read; here only ID.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns() {
            if (_rowDataLong2IntComns == null) {
                _rowDataLong2IntComns = new [] { ColumnId };  // column 0 is a long returned from SQLite and only works as an int the old way. All others are handled the same.
            }
            return _rowDataLong2IntComns;
        }
    }
}
