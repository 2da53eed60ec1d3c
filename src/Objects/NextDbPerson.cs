/*
 * Wraps one stored person record, held in a data object's field dictionary, behind the IDbPerson,
 * media-counter and source-counter interfaces. Reads and writes go straight to named columns,
 * while related facts, relationships, media, tasks, notes and links are fetched or changed through
 * the managers reached from the person manager's NextDB. Choosing a preferred name, sex, birth,
 * death or marriage fact copies that fact's text, sort dates, place and ID into the person's own
 * columns and saves the record at once, so lists and filters can read those columns without
 * loading facts. When the database is privatized, dates, places and most facts of a person judged
 * living are withheld, and the living test reads those copied columns and may also look at the
 * spouse or parents.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TaldaTor.Shared;

using VELBELIO.Data.DB;

using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Every lookup of related data goes through the manager passed to the constructor, and every
    /// column access goes through the wrapped data object.
    /// </summary>
    public sealed class NextDbPerson : NextDbRecord, IDbPerson, IComparable
    {
        /// <summary>
        /// Names of the columns in the data object's field dictionary; each Set-preferred helper
        /// below writes one group of them, and the getters read them back.
        /// </summary>
        public const string ColumnTitleGUID = "PersonGUID";
        public const string ColumnTitlePrivate = "Private";
        public const string ColumnTitleTitle = "Title";
        public const string ColumnTitleGivenName = "GivenName";
        public const string ColumnTitleFamilyName = "FamilyName";
        public const string ColumnTitleNameSuffix = "NameSuffix";
        public const string ColumnTitleFullName = "FullName";
        public const string ColumnTitleFullNameReversed = "FullNameReversed";
        public const string ColumnTitleNameFactID = "NameFactID";
        public const string ColumnTitleSex = "Sex";
        public const string ColumnTitleSexFactID = "SexFactID";
        public const string ColumnTitleBirthDate = "BirthDate";
        public const string ColumnTitleBirthDateSort1 = "BirthDateSort1";
        public const string ColumnTitleBirthDateSort2 = "BirthDateSort2";
        public const string ColumnTitleBirthDateModifier1 = "BirthDateModifier1";
        public const string ColumnTitleBirthDateModifier2 = "BirthDateModifier2";
        public const string ColumnTitleBirthDateYear = "BirthDateYear";
        public const string ColumnTitleBirthPlace = "BirthPlace";
        public const string ColumnTitleBirthPlaceID = "BirthPlaceID";
        public const string ColumnTitleBirthFactID = "BirthFactID";
        public const string ColumnTitleDeathDate = "DeathDate";
        public const string ColumnTitleDeathDateSort1 = "DeathDateSort1";
        public const string ColumnTitleDeathDateSort2 = "DeathDateSort2";
        public const string ColumnTitleDeathDateModifier1 = "DeathDateModifier1";
        public const string ColumnTitleDeathDateModifier2 = "DeathDateModifier2";
        public const string ColumnTitleDeathDateYear = "DeathDateYear";
        public const string ColumnTitleDeathPlace = "DeathPlace";
        public const string ColumnTitleDeathPlaceID = "DeathPlaceID";
        public const string ColumnTitleDeathFactID = "DeathFactID";
        public const string ColumnTitleMarriageDate = "MarriageDate";
        public const string ColumnTitleMarriageDateSort1 = "MarriageDateSort1";
        public const string ColumnTitleMarriageDateSort2 = "MarriageDateSort2";
        public const string ColumnTitleMarriageDateModifier1 = "MarriageDateModifier1";
        public const string ColumnTitleMarriageDateModifier2 = "MarriageDateModifier2";
        public const string ColumnTitleMarriageDateYear = "MarriageDateYear";
        public const string ColumnTitleMarriagePlace = "MarriagePlace";
        public const string ColumnTitleMarriagePlaceID = "MarriagePlaceID";
        public const string ColumnTitleMarriageFactID = "MarriageFactID";
        public const string ColumnTitlePreferredRelID = "PreferredRelID";
        public const string ColumnTitlePreferredMediaFileID = "PreferredMediaFileID";
        public const string ColumnTitleMediaLinkedCounts = "MediaLinkedCounts";
        public const string ColumnTitleLinkedCounts = "LinkedCounts";
        public const string ColumnTitleSequence = "Sequence";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";
        public const string UID = "UpdateDate";

        /// <summary>
        /// Day-number thresholds for the living test, shared by all instances; zero means not yet
        /// computed, and IsLiving fills both on its first call and reuses them after that.
        /// </summary>
        private static int oneHundredYearsAgo = 0;
        private static int oneHundredTwentyYearsAgo = 0;
        /// <summary>
        /// Single metadata instance shared by all person records and returned from GetMetaData.
        /// </summary>
        public static NextDbPersonMetaData MetaData = new NextDbPersonMetaData();
        /// <summary>
        /// Gives access to NextDB, through which every fact, relationship, media, task, note and
        /// link query of this class runs; IsLiving also uses it to load the spouse and parents.
        /// </summary>
        private VELBELIO.Data.NextDB.Managers.IDbPersonManager _manager;

        public NextDbPerson(IDataObject dataObj, Managers.IDbPersonManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        #region Implementation of IDbDataObject

        /// <summary>
        /// Exposes the person manager as the generic data manager; HasPlaces reaches NextDB through
        /// this property.
        /// </summary>
        public override Managers.IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override DateTime CreateDate
        {
            get
            {
                // Direct unbox of the column, so the getter needs a DateTime there; a null or any
                // other type throws on read.
                return (DateTime)DataObject.Fields[ColumnTitleCreateDate];
            }
            set
            {
                DataObject.Fields[ColumnTitleCreateDate] = value;
            }
        }

        public long SyncVersion
        {
            // Read through the data object's own indexer rather than Fields, and widened to a
            // 64-bit value by the unboxing helper.
            get { return VELBELIO.Data.DF.Utils.IntegralUnboxing.ToInt64(DataObject["SyncVersion"]); }
            set { DataObject["SyncVersion"] = value; }
        }

        /// <summary>
        /// Stored as JSON; a null or empty column means no crop.
        /// </summary>
        public ICropShape PreferredMediaFileCrop
        {
            get
            {
                // The as-cast turns a non-string column value into null, which then reads as no
                // crop.
                var json = DataObject.Fields["PreferredMediaFileCrop"] as string;
                // Each read with JSON present deserializes a new CropRect, so changing the
                // returned object does not touch the column until it is assigned back through the
                // setter.
                return string.IsNullOrEmpty(json) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<CropRect>(json);
            }
            // Assigning null stores null; any other shape is serialized to JSON, and the getter
            // always reads it back as a CropRect whatever type was written.
            set { DataObject.Fields["PreferredMediaFileCrop"] = value == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(value); }
        }

        public override DateTime UpdateDate
        {
            get
            {
                // Same direct unbox as CreateDate, so the column needs a DateTime for the getter.
                return (DateTime)DataObject.Fields[ColumnTitleUpdateDate];
            }
            set
            {
                DataObject.Fields[ColumnTitleUpdateDate] = value;
            }
        }
        #endregion

        #region Guid

        /// <summary>
        /// The GUID can be read only through IDbPerson, while the public property below is
        /// write-only; the stored value is converted by the GUID unboxing helper.
        /// </summary>
        Guid IDbPerson.Guid
        {
            get { return VELBELIO.Data.DF.Utils.GuidUnboxing.Convert(DataObject.Fields[ColumnTitleGUID]); }
        }

        public Guid Guid
        {
            set { DataObject.Fields[ColumnTitleGUID] = value; }
        }
        #endregion

        #region Implementation of IDbPerson

        /// <summary>
        /// Copies the list and keeps only Name and Sex facts, the two types still shown for a
        /// hidden living person; the list passed in is not modified.
        /// </summary>
        private IList<IDbFact> FilterPrivateData(IList<IDbFact> data)
        {
            List<IDbFact> l = new List<IDbFact>(data);
            return l.FindAll(dbFact => dbFact.FactTypeId == FactTypeData.Name || dbFact.FactTypeId == FactTypeData.Sex);
        }

        bool IDbPerson.Private
        {
            // Explicit unbox, so the Private column needs a boolean value for the getter.
            get { return (bool)DataObject.Fields[ColumnTitlePrivate]; }
            set { DataObject.Fields[ColumnTitlePrivate] = value; }
        }

        IList<IDbFact> IDbPerson.Facts
        {
            get
            {
                // All facts are fetched from the fact manager on each read; under privacy they are
                // reduced to Name and Sex facts.
                var l = _manager.NextDB.DbFactManager.GetFacts(this);
                if (hidePrivateData)
                {
                    return FilterPrivateData(l);
                }
                return l;
            }
        }

        int IDbPerson.FactCount
        {
            get
            {
                var rc = 0;
                // The filtered count asks the fact manager for Name and Sex only, matching what
                // Facts returns when data is hidden.
                if (hidePrivateData)
                {
                    rc = _manager.NextDB.DbFactManager.GetFactCount(this, FactTypeData.Name, FactTypeData.Sex);
                }
                else
                {
                    rc = _manager.NextDB.DbFactManager.GetFactCount(this);
                }
                return rc;
            }
        }

        IList<IDbFact> IDbPerson.PreferredFacts
        {
            get
            {
                // Same privacy reduction as Facts, applied to the preferred facts.
                var l = _manager.NextDB.DbFactManager.GetPreferredFacts(this);
                if (hidePrivateData)
                {
                    return FilterPrivateData(l);
                }
                return l;
            }
        }

        /// <summary>
        /// Relationships, tasks and notes are queried from their managers on every read, with no
        /// privacy filtering.
        /// </summary>
        IList<IDbRelationship> IDbPerson.Relationships
        {
            get { return _manager.NextDB.DbRelationshipManager.GetRelationships(this); }
        }

        IList<IDbTask> IDbPerson.Tasks
        {
            get { return _manager.NextDB.DbTaskManager.GetTasks(this); }
        }

        IList<IDbNote> IDbPerson.Notes
        {
            get { return _manager.NextDB.DbNoteManager.GetNotes(this); }
        }

        IDbRelationship IDbPerson.PreferredRelationship
        {
            // A null column becomes ID 0, which is passed to the relationship manager's lookup as
            // is.
            get { return _manager.NextDB.DbRelationshipManager.Get(GetNInt32Data(ColumnTitlePreferredRelID) ?? 0); }

            set
            {
                // Stores the relationship ID, or null when none is given; the marriage columns are
                // then refreshed from that relationship's own preferred marriage fact, so the
                // copied marriage date and place follow the preferred spouse.
                // SetPreferredMarriageFact saves the record.
                DataObject.Fields[ColumnTitlePreferredRelID] = (value == null) ? (int?)null : value.ID;
                if (value != null)
                {
                    SetPreferredMarriageFact(value.GetFactPreferred(FactTypeData.Marriage));
                }
                else
                {
                    SetPreferredMarriageFact(null);
                }
            }
        }

        int IDbPerson.PreferredRelationshipId
        {
            get { return GetNInt32Data(ColumnTitlePreferredRelID) ?? 0; }

            set
            {
                // Zero is stored as null, which the getter's ?? 0 turns back into 0; a nonzero
                // value loads the relationship to refresh the marriage columns, the same way the
                // object setter does.
                DataObject.Fields[ColumnTitlePreferredRelID] = value == 0 ? (int?)null : value; ;
                if (value != 0)
                {
                    IDbRelationship r = _manager.NextDB.DbRelationshipManager.Get(value);
                    SetPreferredMarriageFact(r.GetFactPreferred(FactTypeData.Marriage));
                }
                else
                {
                    SetPreferredMarriageFact(null);
                }
            }
        }

        IDbChildRelationship IDbPerson.PreferredChildRelationship
        {
            get
            {
                // The preferred child relationship is kept by the child relationship manager, not
                // in a column of this record.
                return _manager.NextDB.DbChildRelationshipManager.GetPreferredChildRelationship(this);
            }

            set
            {
                _manager.NextDB.DbChildRelationshipManager.SetPreferredChildRelationship(this, value);
            }
        }

        int IDbPerson.PreferredChildRelationshipId
        {
            get
            {
                IDbChildRelationship child = _manager.NextDB.DbChildRelationshipManager.GetPreferredChildRelationship(this);
                // Returns 0 when there is no preferred child relationship.
                return (child != null) ? child.ID : 0;
            }

            set
            {
                int iD = value;
                // Looks the child relationship up by ID and hands the result to the manager; what
                // an unknown ID yields depends on the manager's Get.
                var child = _manager.NextDB.DbChildRelationshipManager.Get(iD);
                _manager.NextDB.DbChildRelationshipManager.SetPreferredChildRelationship(this, child);
            }
        }

        void IDbPerson.SetPreferredRelationship(IDbRelationship relationship, IDbFact marriageFact)
        {
            // Unlike the PreferredRelationship setter, the marriage columns come from the caller's
            // marriageFact rather than the relationship's preferred fact; a null relationship
            // clears them whatever fact is passed.
            DataObject.Fields[ColumnTitlePreferredRelID] = (relationship == null) ? (int?)null : relationship.ID;

            if (relationship != null)
            {
                SetPreferredMarriageFact(marriageFact);
            }
            else
            {
                SetPreferredMarriageFact(null);
            }
        }

        private void SetPreferredNameFact(IDbFact fact)
        {
            if (fact != null)
            {
                // Title keeps the fact's raw text, while the other name columns hold the parts
                // PersonName.Decode extracts from it; NameFactID links back to the fact so
                // GetFactPreferred and Remove can find it.
                var n = PersonName.Decode(fact.Text);

                DataObject.Fields[ColumnTitleTitle] = fact.Text;
                DataObject.Fields[ColumnTitleGivenName] = n.GivenName;
                DataObject.Fields[ColumnTitleFamilyName] = n.FamilyName;
                DataObject.Fields[ColumnTitleNameSuffix] = n.NameSuffix;
                DataObject.Fields[ColumnTitleFullName] = n.FullName;
                DataObject.Fields[ColumnTitleFullNameReversed] = n.FullNameReversed;

                DataObject.Fields[ColumnTitleNameFactID] = fact.ID;
            }
            else
            {
                DataObject.Fields[ColumnTitleTitle] = null;
                DataObject.Fields[ColumnTitleGivenName] = null;
                DataObject.Fields[ColumnTitleFamilyName] = null;
                DataObject.Fields[ColumnTitleNameSuffix] = null;
                DataObject.Fields[ColumnTitleFullName] = null;
                DataObject.Fields[ColumnTitleFullNameReversed] = null;

                DataObject.Fields[ColumnTitleNameFactID] = null;
            }

            // Each Set-preferred helper saves the record itself, so every call writes to storage
            // once.
            Save();
        }

        private void SetPreferredBirthFact(IDbFact fact)
        {
            if (fact != null)
            {
                // DateValidator returns the parsed date and an optional range; Sort1 and Modifier1
                // come from the date, while Sort2 and Modifier2 come from the range end and stay
                // null when the date is not a range.
                var tuple = DateValidator.Validate(fact.Date?.DecodeDate());
                var d = tuple.Item1;
                var range = tuple.Item2;
	            
                DataObject.Fields[ColumnTitleBirthDate] = fact.Date;
                DataObject.Fields[ColumnTitleBirthDateSort1] = d.SortDate;
                DataObject.Fields[ColumnTitleBirthDateModifier1] = d.SortModifier;
                DataObject.Fields[ColumnTitleBirthDateSort2] = range?.End.SortDate;
                DataObject.Fields[ColumnTitleBirthDateModifier2] = range?.End.SortModifier;
                DataObject.Fields[ColumnTitleBirthDateYear] = d.Year;

                // Place name and place ID are stored together, and both are cleared when the fact
                // has no place.
                IDbPlace p = fact.Place;
                if (p != null)
                {
                    DataObject.Fields[ColumnTitleBirthPlace] = p.Name;
                    DataObject.Fields[ColumnTitleBirthPlaceID] = p.ID;
                }
                else
                {
                    DataObject.Fields[ColumnTitleBirthPlace] = null;
                    DataObject.Fields[ColumnTitleBirthPlaceID] = null;
                }

                DataObject.Fields[ColumnTitleBirthFactID] = fact.ID;
            }
            else
            {
                DataObject.Fields[ColumnTitleBirthDate] = null;
                // Clearing does not null every sort column: Sort1, Modifier1 and Year take the
                // values DateValidator gives for a missing date, so they hold the validator's
                // default rather than null.
                var date = DateValidator.Validate(null).Item1;
                DataObject.Fields[ColumnTitleBirthDateSort1] = date.SortDate;
                DataObject.Fields[ColumnTitleBirthDateModifier1] = date.SortModifier;
                DataObject.Fields[ColumnTitleBirthDateSort2] = null;
                DataObject.Fields[ColumnTitleBirthDateModifier2] = null;
                DataObject.Fields[ColumnTitleBirthDateYear] = date.Year;

                DataObject.Fields[ColumnTitleBirthPlace] = null;
                DataObject.Fields[ColumnTitleBirthPlaceID] = null;

                DataObject.Fields[ColumnTitleBirthFactID] = null;
            }
            Save();
        }

        private void SetPreferredDeathFact(IDbFact fact)
        {
            if (fact != null)
            {
                // Same column layout and clearing rules as the birth helper, applied to the death
                // columns.
                var tuple = DateValidator.Validate(fact.Date?.DecodeDate());
                var d = tuple.Item1;
                var range = tuple.Item2;

                DataObject.Fields[ColumnTitleDeathDate] = fact.Date;
                DataObject.Fields[ColumnTitleDeathDateSort1] = d.SortDate;
                DataObject.Fields[ColumnTitleDeathDateModifier1] = d.SortModifier;
                DataObject.Fields[ColumnTitleDeathDateSort2] = range?.End.SortDate;
                DataObject.Fields[ColumnTitleDeathDateModifier2] = range?.End.SortModifier;
                DataObject.Fields[ColumnTitleDeathDateYear] = d.Year;

                IDbPlace p = fact.Place;
                if (p != null)
                {
                    DataObject.Fields[ColumnTitleDeathPlace] = p.Name;
                    DataObject.Fields[ColumnTitleDeathPlaceID] = p.ID;
                }
                else
                {
                    DataObject.Fields[ColumnTitleDeathPlace] = null;
                    DataObject.Fields[ColumnTitleDeathPlaceID] = null;
                }

                DataObject.Fields[ColumnTitleDeathFactID] = fact.ID;
            }
            else
            {
                DataObject.Fields[ColumnTitleDeathDate] = null;
                var date = DateValidator.Validate(null).Item1;
                DataObject.Fields[ColumnTitleDeathDateSort1] = date.SortDate;
                DataObject.Fields[ColumnTitleDeathDateModifier1] = date.SortModifier;
                DataObject.Fields[ColumnTitleDeathDateSort2] = null;
                DataObject.Fields[ColumnTitleDeathDateModifier2] = null;
                DataObject.Fields[ColumnTitleDeathDateYear] = date.Year;

                DataObject.Fields[ColumnTitleDeathPlace] = null;
                DataObject.Fields[ColumnTitleDeathPlaceID] = null;

                DataObject.Fields[ColumnTitleDeathFactID] = null;
            }
            Save();
        }

        private void SetPreferredMarriageFact(IDbFact fact)
        {
            if (fact != null)
            {
                // Same column layout again for the marriage columns; these are also rewritten
                // whenever the preferred relationship changes.
                var tuple = DateValidator.Validate(fact.Date?.DecodeDate());
                var d = tuple.Item1;
                var range = tuple.Item2;

                DataObject.Fields[ColumnTitleMarriageDate] = fact.Date;
                DataObject.Fields[ColumnTitleMarriageDateSort1] = d.SortDate;
                DataObject.Fields[ColumnTitleMarriageDateModifier1] = d.SortModifier;
                DataObject.Fields[ColumnTitleMarriageDateSort2] = range?.End.SortDate;
                DataObject.Fields[ColumnTitleMarriageDateModifier2] = range?.End.SortModifier;
                DataObject.Fields[ColumnTitleMarriageDateYear] = d.Year;

                IDbPlace p = fact.Place;
                if (p != null)
                {
                    DataObject.Fields[ColumnTitleMarriagePlace] = p.Name;
                    DataObject.Fields[ColumnTitleMarriagePlaceID] = p.ID;
                }
                else
                {
                    DataObject.Fields[ColumnTitleMarriagePlace] = null;
                    DataObject.Fields[ColumnTitleMarriagePlaceID] = null;
                }

                DataObject.Fields[ColumnTitleMarriageFactID] = fact.ID;
            }
            else
            {
                DataObject.Fields[ColumnTitleMarriageDate] = null;
                var date = DateValidator.Validate(null).Item1;
                DataObject.Fields[ColumnTitleMarriageDateSort1] = date.SortDate;
                DataObject.Fields[ColumnTitleMarriageDateModifier1] = date.SortModifier;
                DataObject.Fields[ColumnTitleMarriageDateSort2] = null;
                DataObject.Fields[ColumnTitleMarriageDateModifier2] = null;
                DataObject.Fields[ColumnTitleMarriageDateYear] = date.Year;

                DataObject.Fields[ColumnTitleMarriagePlace] = null;
                DataObject.Fields[ColumnTitleMarriagePlaceID] = null;
            
                DataObject.Fields[ColumnTitleMarriageFactID] = null;
            }
            Save();
        }

        private void SetPreferredSexFact(IDbFact fact)
        {
            if (fact != null)
            {
                DataObject.Fields[ColumnTitleSex] = fact.Text;
                DataObject.Fields[ColumnTitleSexFactID] = fact.ID;
            }
            else
            {
                // With no fact, Sex holds the text form of PersonSex.SexUnknown's integer value,
                // the same fallback the Sex getter and the filter use for a null column.
                DataObject.Fields[ColumnTitleSex] = Convert.ToString((int)PersonSex.SexUnknown);
                DataObject.Fields[ColumnTitleSexFactID] = null;
            }
            Save();
        }

        bool IDbPerson.SetFactPreferred(IDbFact fact)
        {
            // Copies the fact into its column group first, and a fact of any other type changes no
            // column; in every case the fact manager is then told to mark the fact preferred, and
            // the method returns true.
            switch (fact.FactTypeId)
            {
                case FactTypeData.Name:
                    SetPreferredNameFact(fact);
                    break;
                case FactTypeData.Sex:
                    SetPreferredSexFact(fact);
                    break;
                case FactTypeData.Birth:
                    SetPreferredBirthFact(fact);
                    break;
                case FactTypeData.Death:
                    SetPreferredDeathFact(fact);
                    break;
                case FactTypeData.Marriage:
                    SetPreferredMarriageFact(fact);
                    break;
            }

            _manager.NextDB.DbFactManager.SetFactPreferred(fact);

            return true;
        }

        bool IDbPerson.ClearFactPreferred(int factTypeId)
        {
            // Clears only this record's copied columns; unlike SetFactPreferred it does not call
            // the fact manager, and unknown types are ignored. Always returns true.
            switch (factTypeId)
            {
                case FactTypeData.Name:
                    SetPreferredNameFact(null);
                    break;
                case FactTypeData.Sex:
                    SetPreferredSexFact(null);
                    break;
                case FactTypeData.Birth:
                    SetPreferredBirthFact(null);
                    break;
                case FactTypeData.Death:
                    SetPreferredDeathFact(null);
                    break;
                case FactTypeData.Marriage:
                    SetPreferredMarriageFact(null);
                    break;
            }

            return true;
        }

        IDbFact IDbPerson.GetFactPreferred(int factTypeId)
        {
            // Hidden living persons yield null for every fact type except Name and Sex.
            if (hidePrivateData &&
                factTypeId != FactTypeData.Name &&
                factTypeId != FactTypeData.Sex)
            {
                return null;
            }
            // When the matching fact-ID column is set, the fact is loaded by that ID; otherwise,
            // and for other types, the fact manager searches for this person's preferred fact of
            // the type.
            if (factTypeId == FactTypeData.Marriage &&
                DataObject.Fields[ColumnTitleMarriageFactID] != null)
            {
                return _manager.NextDB.DbFactManager.Get(GetInt32Data(ColumnTitleMarriageFactID));
            }
            if (factTypeId == FactTypeData.Name &&
                DataObject.Fields[ColumnTitleNameFactID] != null)
            {
                return _manager.NextDB.DbFactManager.Get(GetInt32Data(ColumnTitleNameFactID));
            }
            if (factTypeId == FactTypeData.Sex &&
                DataObject.Fields[ColumnTitleSexFactID] != null)
            {
                return _manager.NextDB.DbFactManager.Get(GetInt32Data(ColumnTitleSexFactID));
            }
            if (factTypeId == FactTypeData.Birth &&
                DataObject.Fields[ColumnTitleBirthFactID] != null)
            {
                return _manager.NextDB.DbFactManager.Get(GetInt32Data(ColumnTitleBirthFactID));
            }
            if (factTypeId == FactTypeData.Death &&
                DataObject.Fields[ColumnTitleDeathFactID] != null)
            {
                return _manager.NextDB.DbFactManager.Get(GetInt32Data(ColumnTitleDeathFactID));
            }

            return _manager.NextDB.DbFactManager.GetFactPreferred(this, factTypeId);
        }

        IList<IDbFact> IDbPerson.GetFacts(int factTypeId)
        {
            // Returns a new empty list rather than null for hidden types, so callers can iterate
            // without a null check.
            if (hidePrivateData &&
                factTypeId != FactTypeData.Name &&
                factTypeId != FactTypeData.Sex)
            {
                return new List<IDbFact>();
            }
            return _manager.NextDB.DbFactManager.GetFacts(this, factTypeId);
        }

        IDbFact IDbPerson.CreateFact(int id, int factTypeId)
        {
            return _manager.NextDB.DbFactManager.CreateFact(this, id, factTypeId);
        }

        bool IDbPerson.AddFact(IDbFact fact)
        {
            return _manager.NextDB.DbFactManager.AddFact(this, fact);
        }

        IDbMediaFile IDbPerson.CreateMediaFile()
        {
            return _manager.NextDB.DbMediaFileManager.CreateMediaFile(this, -1);
        }

        bool IDbPerson.AddMediaFile(IDbMediaFile mediaFile, int order)
        {
            return _manager.NextDB.DbMediaLinkManager.AddMediaFile(this, mediaFile, order);
        }

        void IDbPerson.Remove(IDbMediaFile mediaFile)
        {
            _manager.NextDB.DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
        }

        IList<long> IDbPerson.MediaFilesIds(bool includePrivate)
        {
            return _manager.NextDB.DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
        }

        IList<IDbMediaFile> IDbPerson.MediaFiles
        {
            get { return _manager.NextDB.DbMediaFileManager.GetMediaFiles(this); }
        }

        IDbMediaFile IDbPerson.PreferredMediaFile
        {
            get
            {
                // A null column means no preferred media file, and no lookup is made.
                return ((DataObject.Fields[ColumnTitlePreferredMediaFileID] != null)
                    ? _manager.NextDB.DbMediaFileManager.Get(GetInt32Data(ColumnTitlePreferredMediaFileID))
                    : null);
            }

            // Only the ID column changes; the record is not saved here and the linked-media counts
            // are untouched.
            set { DataObject.Fields[ColumnTitlePreferredMediaFileID] = (value == null) ? (int?)null : value.ID; }
        }

        int IDbPerson.PreferredMediaFileId
        {
            get { return GetNInt32Data(ColumnTitlePreferredMediaFileID) ?? 0; }
            // Zero clears the column, mirroring the getter's ?? 0.
            set { DataObject.Fields[ColumnTitlePreferredMediaFileID] = (value == 0) ? (int?)null : value; ; }
        }

        IDbMediaLink IDbPerson.GetMediaLink(int mediaId)
        {
            return _manager.NextDB.DbMediaLinkManager.GetMediaLink(mediaId, this);
        }

        IDbTask IDbPerson.CreateTask()
        {
            return _manager.NextDB.DbTaskManager.CreateTask(this);
        }

        IDbNote IDbPerson.CreateNote()
        {
            return _manager.NextDB.DbNoteManager.CreateNote(this);
        }

        /// <summary>
        /// Goes straight to the fact manager's RemoveObject, unlike IDbPerson.Remove(IDbFact)
        /// below, which detaches the fact and updates this record's columns.
        /// </summary>
        public void RemoveFact(IDbFact fact)
        {
            _manager.NextDB.DbFactManager.RemoveObject(fact);
        }

        bool IDbPerson.Remove(IDbFact fact)
        {
            // The fact ID is compared with each copied fact-ID column in turn (name, sex, birth,
            // death, marriage); because of the else-if chain only the first match is cleared, and
            // a null column compares as 0.
            if (fact.ID == (GetNInt32Data(ColumnTitleNameFactID) ?? 0))
            {
                ((IDbPerson)this).ClearFactPreferred(FactTypeData.Name);
            }
            else if (fact.ID == (GetNInt32Data(ColumnTitleSexFactID) ?? 0))
            {
                ((IDbPerson)this).ClearFactPreferred(FactTypeData.Sex);
            }
            else if (fact.ID == (GetNInt32Data(ColumnTitleBirthFactID) ?? 0))
            {
                ((IDbPerson)this).ClearFactPreferred(FactTypeData.Birth);
            }
            else if (fact.ID == (GetNInt32Data(ColumnTitleDeathFactID) ?? 0))
            {
                ((IDbPerson)this).ClearFactPreferred(FactTypeData.Death);
            }
            else if (fact.ID == (GetNInt32Data(ColumnTitleMarriageFactID) ?? 0))
            {
                ((IDbPerson)this).ClearFactPreferred(FactTypeData.Marriage);
            }
            ((IDbPerson)this).SourceCount -= ((IDbSourceCounter)fact).SourceCount;

            // By now the matching preferred columns are cleared and the fact's source count has
            // been subtracted from this person's (for example 5 minus 2 leaves 3, saved by the
            // SourceCount setter); the fact is then unlinked by zeroing LinkId and TableId and
            // saved, not deleted.
            fact.LinkId = 0;
            fact.TableId = 0;
            fact.Save();

            return true;
        }

        bool IDbPerson.Remove(IDbRelationship relationship)
        {
            return _manager.NextDB.DbRelationshipManager.RemoveObject(relationship);
        }

        bool IDbPerson.Remove(IDbTask task)
        {
            return _manager.NextDB.DbTaskManager.RemoveObject(task);
        }

        bool IDbPerson.Remove(IDbNote note)
        {
            return _manager.NextDB.DbNoteManager.RemoveObject(note);
        }

        IList<IDbChildRelationship> IDbPerson.ChildRelationships
        {
            get { return _manager.NextDB.DbChildRelationshipManager.GetChildRelationships(this); }
        }

        IDbChildRelationship IDbPerson.CreateChildRelationship(IDbRelationship relationship)
        {
            return _manager.NextDB.DbChildRelationshipManager.CreateChildRelationship(this, relationship);
        }

        bool IDbPerson.Remove(IDbChildRelationship child)
        {
            return _manager.NextDB.DbChildRelationshipManager.RemoveObject(child);
        }

        IList<IDbSourceLink> IDbPerson.AssociatedSourceLinks
        {
            get { return _manager.NextDB.DbCitationLinkManager.GetAssociatedSourceLinks(this); }
        }

        bool IDbPerson.FilterMatchVital(PersonFilterParameters parameters)
        {
            // Only the part chosen by FilterPart is loaded: Date fills integerData from the
            // obsolete date accessors and Place fills stringData from the place column, while Sex
            // and Name fill stringData whatever the part. Unmatched types leave stringData null
            // and integerData 0, so only date checks against 0 can then succeed.
            var rc = false;
            string stringData = null;
            var integerData = 0;

            //
            // Get the fact/object specific data.
            //
            switch (parameters.FactType)
            {
                case FactTypeData.Birth:
                    if (parameters.FilterPart == FilterPart.Date)
                    {
                        integerData = this.BirthDate1;
                    }
                    else if (parameters.FilterPart == FilterPart.Place) 
                    {
                        // A missing place becomes an empty string, so text criteria still run on
                        // "" instead of skipping the comparison.
                        stringData = DataObject.Fields[ColumnTitleBirthPlace] as string ?? string.Empty;
                    }
                    break;

                case FactTypeData.Death:
                    if (parameters.FilterPart == FilterPart.Date)
                    {
                        integerData = this.DeathDate1;
                    }
                    else if (parameters.FilterPart == FilterPart.Place)
                    {
                        stringData = DataObject.Fields[ColumnTitleDeathPlace] as string ?? string.Empty;
                    }
                    break;

                case FactTypeData.Marriage:
                    if (parameters.FilterPart == FilterPart.Date)
                    {
                        integerData = this.MarriageDate1;
                    }
                    else if (parameters.FilterPart == FilterPart.Place)
                    {
                        stringData = DataObject.Fields[ColumnTitleMarriagePlace] as string ?? string.Empty;
                    }
                    break;

                case FactTypeData.Sex:
                    stringData = DataObject.Fields[ColumnTitleSex] as string ?? Convert.ToString((int)PersonSex.SexUnknown);
                    break;

                case FactTypeData.Name:
                    // Name is re-encoded from the three stored parts, the same way the Name
                    // property builds it.
                    stringData = PersonName.EncodeOrEmpty(
                        DataObject.Fields[ColumnTitleGivenName]?.ToString(),
                        DataObject.Fields[ColumnTitleFamilyName]?.ToString(),
                        DataObject.Fields[ColumnTitleNameSuffix]?.ToString());
                    break;
            }

            //
            // Now perform the needed comparison based upon the filter criteria.
            //
	        if (parameters.FilterPart == FilterPart.Date)
	        {
	            // Date comparisons use the first value parsed from the date text, with 0 meaning
	            // the column is empty.
	            if (parameters.FilterExpression == FilterCriteria.Equal)
	            {
	                rc = (parameters.MatchDateOrValue == integerData);
	            }
	            else if (parameters.FilterExpression == FilterCriteria.Before)
	            {
	                // Before excludes empty dates, since 0 would otherwise be before every
	                // positive match value; After needs no such guard while the match value is 0
	                // or more.
	                rc = (parameters.MatchDateOrValue > integerData && integerData != 0);
	            }
	            else if (parameters.FilterExpression == FilterCriteria.After)
	            {
	                rc = (parameters.MatchDateOrValue < integerData);
	            }
	            else if (parameters.FilterExpression == FilterCriteria.NotEqual)
	            {
	                rc = !(parameters.MatchDateOrValue == integerData);
	            }
	            else if (parameters.FilterExpression == FilterCriteria.MissingField)
	            {
	                // MissingField and NotMissingField test only whether the first date value is
	                // 0; any other criterion leaves rc false.
	                rc = (integerData == 0);
	            }
                else if (parameters.FilterExpression == FilterCriteria.NotMissingField)
	            {
                    rc = (integerData != 0);
	            }
	        }
	        else if (stringData != null)
            {
                // CompareText does a positive match, and NotEqual and NotContains reuse it with
                // the result inverted. Example: matching "Smith" against the place "Smithfield"
                // gives true, so NotContains returns false.
                rc = CompareText(parameters,
                    stringData
                    );
                if (parameters.FilterExpression == FilterCriteria.NotEqual
                    || parameters.FilterExpression == FilterCriteria.NotContains)
                {
                    rc = !rc;
                }
            }

            return rc;
        }

        bool IDbPerson.FilterMatch(PersonFilterParameters parameters)
        {
            return _manager.NextDB.PersonFilterMatch(this, parameters);
        }

        private bool CompareText(PersonFilterParameters parameters, string text)
        {
            // Missing and NotMissing only test for empty text and ignore MatchString.
            if (parameters.FilterExpression == FilterCriteria.MissingField)
            {
                return ((text == null) || (text.Length == 0));
            }

            if (parameters.FilterExpression == FilterCriteria.NotMissingField)
            {
                return ((text != null) && (text.Length > 0));
            }

            // A null text or match string never matches, and empty text matches only an empty
            // match string.
            if (text == null
                || parameters.MatchString == null
                || (text.Equals("") && parameters.MatchString.Length > 0))
            {
                return false;
            }

            if (text.Equals("") && parameters.MatchString.Equals(""))
            {
                return true;
            }

            string s = parameters.MatchString;
            // Commas become spaces and runs of spaces collapse to one before splitting into words.
            // Example: "Smith,  John" becomes "Smith   John", then "Smith John", then the words
            // Smith and John.
            s = s.Replace(",", " ");
            for (; s.IndexOf("  ") > -1; s = s.Replace("  ", " ")) ;
            string[] sa = s.Split(' ');

            int found = 0;
            for (int i = 0; i < sa.Length; i++)
            {
                // Each word is searched as a substring, ignoring case under the current culture.
                // AnyMatch returns true at the first hit; otherwise all words must be found, so
                // "John Smith" matches "Smith, John" in either mode but "Jon Smith" only with
                // AnyMatch. A leading or trailing space leaves an empty word, which IndexOf finds
                // at position 0, so it counts as found.
                if (text.IndexOf(sa[i], StringComparison.CurrentCultureIgnoreCase) > -1)
                {
                    found++;
                }
                if (parameters.FilterMatch == FilterMatch.AnyMatch && found > 0) return true;
            }
            return found == sa.Length;
        }

        string IDbPerson.Name
        {
            get
            {
                // Built from the stored parts, so it reflects direct writes to GivenName,
                // FamilyName and NameSuffix even when no name fact is preferred; it is not hidden
                // under privacy.
                return PersonName.EncodeOrEmpty(
                    DataObject.Fields[ColumnTitleGivenName]?.ToString(),
                    DataObject.Fields[ColumnTitleFamilyName]?.ToString(),
                    DataObject.Fields[ColumnTitleNameSuffix]?.ToString());
            }
        }

        int IDbPerson.NameFactId
        {
            get { return GetNInt32Data(ColumnTitleNameFactID) ?? 0; }
        }

        string IDbPerson.Sex
        {
            // A null column reads as the unknown-sex code in text form, matching what clearing the
            // sex fact stores.
            get { return DataObject.Fields[ColumnTitleSex] as string ?? Convert.ToString((int)PersonSex.SexUnknown); }
        }

        int IDbPerson.SexFactId
        {
            get { return GetNInt32Data(ColumnTitleSexFactID) ?? 0; }
        }

        string IDbPerson.BirthDate
        {
            get
            {
                // Under privacy a living person's birth date and year read as null, the place as
                // empty and the IDs as 0; the death getters below follow the same rule.
                return (hidePrivateData)
                    ? null
                    : DataObject.Fields[ColumnTitleBirthDate] as string;
            }
        }

        int? IDbPerson.BirthDateYear
        {
            get
            {
                return (hidePrivateData)
                    ? null
                    : VELBELIO.Data.DF.Utils.IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleBirthDateYear]);
            }
        }

        [Obsolete]
        internal int BirthDate1
        {
            // Parses the stored birth date text on each read into its first numeric value;
            // IsLiving and the date filter compare these numbers and treat 0 as no date.
            get { return ((string)DataObject.Fields[ColumnTitleBirthDate]).GetDate1(); }
        }

        [Obsolete]
        internal int BirthDate2
        {
            // The second numeric value of the same text, which IsLiving checks beside the first; 0
            // means there is none.
            get { return ((string)DataObject.Fields[ColumnTitleBirthDate]).GetDate2(); }
        }

        string IDbPerson.BirthPlace
        {
            get
            {
                return (hidePrivateData)
                    ? string.Empty
                    : (string)DataObject.Fields[ColumnTitleBirthPlace] ?? string.Empty;
            }
        }

        int IDbPerson.BirthPlaceID
        {
            get
            {
                return (hidePrivateData)
                    ? 0
                    : GetNInt32Data(ColumnTitleBirthPlaceID) ?? 0;
            }
        }

        int IDbPerson.BirthFactId
        {
            get
            {
                var isPrivateData = (hidePrivateData);

                return (isPrivateData)
                    ? 0
                    : GetNInt32Data(ColumnTitleBirthFactID) ?? 0;
            }
        }

        string IDbPerson.DeathDate
        {
            get
            {
                return (hidePrivateData)
                    ? null
                    : DataObject.Fields[ColumnTitleDeathDate] as string;
            }
        }

        [Obsolete]
        internal int DeathDate1
        {
            get { return ((string)DataObject.Fields[ColumnTitleDeathDate]).GetDate1(); }
        }

        [Obsolete]
        internal int DeathDate2
        {
            get { return ((string)DataObject.Fields[ColumnTitleDeathDate]).GetDate2(); }
        }

        string IDbPerson.DeathPlace
        {
            get
            {
                return (hidePrivateData)
                    ? string.Empty
                    : (string)DataObject.Fields[ColumnTitleDeathPlace] ?? string.Empty;
            }
        }

        int IDbPerson.DeathPlaceID
        {
            get
            {
                return (hidePrivateData)
                    ? 0
                    : GetNInt32Data(ColumnTitleDeathPlaceID) ?? 0;
            }
        }

        int IDbPerson.DeathFactId
        {
            get
            {
                return (hidePrivateData)
                    ? 0
                    : GetNInt32Data(ColumnTitleDeathFactID) ?? 0;
            }
        }

        string IDbPerson.MarriageDate
        {
            get
            {
                // Marriage getters use hidePrivateRelationshipData, which tests the same
                // privatized-and-living condition as hidePrivateData.
                return (hidePrivateRelationshipData)
                    ? null
                    : DataObject.Fields[ColumnTitleMarriageDate] as string;
            }
        }

        [Obsolete]
        internal int MarriageDate1
        {
            get { return ((string)DataObject.Fields[ColumnTitleMarriageDate]).GetDate1(); }
        }

        [Obsolete]
        internal int MarriageDate2
        {
            get { return ((string)DataObject.Fields[ColumnTitleMarriageDate]).GetDate2(); }
        }

        string IDbPerson.MarriagePlace
        {
            get
            {
                return (hidePrivateRelationshipData)
                    ? string.Empty
                    : (string)DataObject.Fields[ColumnTitleMarriagePlace] ?? string.Empty;
            }
        }

        int IDbPerson.MarriagePlaceID
        {
            get
            {
                return (hidePrivateRelationshipData)
                    ? 0
                    : GetNInt32Data(ColumnTitleMarriagePlaceID) ?? 0;
            }
        }

        int IDbPerson.MarriageFactId
        {
            get
            {
                return (hidePrivateRelationshipData)
                    ? 0
                    : GetNInt32Data(ColumnTitleMarriageFactID) ?? 0;
            }
        }

        string IDbPerson.FamilyName
        {
            // The name part setters write a single column and neither save nor update FullName,
            // FullNameReversed or NameFactID; SetPreferredNameFact is the path that keeps those
            // columns consistent.
            get { return DataObject.Fields[ColumnTitleFamilyName] as string; }
            set { DataObject.Fields[ColumnTitleFamilyName] = value; }
        }

        string IDbPerson.GivenName
        {
            get { return DataObject.Fields[ColumnTitleGivenName] as string; }
            set { DataObject.Fields[ColumnTitleGivenName] = value; }
        }

        string IDbPerson.NameSuffix
        {
            get { return DataObject.Fields[ColumnTitleNameSuffix] as string; }
            set { DataObject.Fields[ColumnTitleNameSuffix] = value; }
        }

        string IDbPerson.FullName
        {
            get { return DataObject.Fields[ColumnTitleFullName] as string; }
            set { DataObject.Fields[ColumnTitleFullName] = value; }
        }

        string IDbPerson.FullNameReversed
        {
            get { return DataObject.Fields[ColumnTitleFullNameReversed] as string; }
            set { DataObject.Fields[ColumnTitleFullNameReversed] = value; }
        }

        string IDbPerson.Title
        {
            get { return DataObject.Fields[ColumnTitleTitle] as string; }
            set { DataObject.Fields[ColumnTitleTitle] = value; }
        }

        private bool hidePrivateData
        {
            // Short-circuits on IsPrivitized, so the living test, which may query facts,
            // relationships and relatives, runs only for a privatized database; it runs again on
            // every gated read.
            get { return (_manager.NextDB.IsPrivitized && ((IDbPerson)this).IsLiving(true)); }
        }

        private bool hidePrivateRelationshipData
        {
            get { return (_manager.NextDB.IsPrivitized && isPersonPrivate); }
        }

        private bool isPersonPrivate
        {
            // Same living test as hidePrivateData, without the privatized check.
            get { return (((IDbPerson)this).IsLiving(true)); }
        }

        bool IDbPerson.IsLiving(bool checkSpouse)
        {
            // Starts from true and narrows in steps, each running only while rc is still true; the
            // spouse and parent fallbacks run only when a step failed and no death event was
            // found.
            bool rc = true;
            
            // Computed once per process: each threshold is dff plus the days from the reference
            // date dt to now, minus the days in the last 100 (then 120) years. Example: with 9000
            // days since dt and 36524 days in 100 years, oneHundredYearsAgo is dff minus 27524.
            if (oneHundredYearsAgo == 0)
            {
                int dff = 2451545;
                DateTime now = DateTime.UtcNow;
                DateTime dt = new DateTime(2000, 1, 1);
                DateTime hundred = DateTime.UtcNow;
                hundred = hundred.AddYears(-100);

                TimeSpan ts = new TimeSpan(now.Ticks - dt.Ticks);
                TimeSpan hundredD = new TimeSpan(now.Ticks - hundred.Ticks);
                oneHundredYearsAgo = dff + ts.Days - hundredD.Days;

                hundred = hundred.AddYears(-20);
                hundredD = new TimeSpan(now.Ticks - hundred.Ticks);
                oneHundredTwentyYearsAgo = dff + ts.Days - hundredD.Days;
            }


            // Step 1: the person may be living only when both death date values are 0 and no death
            // place ID is stored; noDeathEvt records this.
            rc = DeathDate1 == 0 && DeathDate2 == 0 && (GetNInt32Data(ColumnTitleDeathPlaceID) ?? 0) == 0;
            bool noDeathEvt = rc;

            // Step 2: birth values are shifted right by 9 bits before comparing with the day
            // threshold; no birth date passes, otherwise the first shifted value, and the second
            // when it is nonzero, must exceed oneHundredTwentyYearsAgo.
            if (rc) rc = BirthDate1 == 0 ||
                BirthDate1 >> 9 > oneHundredTwentyYearsAgo &&
                (BirthDate2 >> 9 > oneHundredTwentyYearsAgo || BirthDate2 == 0);

            // Step 3: the same check on the marriage values against the 100-year threshold.
            if (rc) rc = MarriageDate1 == 0 ||
                MarriageDate1 >> 9 > oneHundredYearsAgo &&
                (MarriageDate2 >> 9 > oneHundredYearsAgo || MarriageDate2 == 0);

            if (rc)
            {
                // Step 4: any death-related fact stored for this person makes them not living, and
                // noDeathEvt is reset to match.
                rc = !(_manager.NextDB.DbFactManager.HasDeathRelatedFact(this));
                noDeathEvt = rc;
            }

            // Step 5: rc can only be true here when no death data exists, so this reduces to
            // having some birth value; a person with no dates at all ends as not living unless a
            // relative is found living.
            if (rc) rc = !(DeathDate1 == 0 && DeathDate2 == 0
                && ((GetNInt32Data(ColumnTitleDeathPlaceID) ?? 0) == 0) && BirthDate1 == 0) || BirthDate2 != 0;

            if (!rc && noDeathEvt)
            {
                //
                // check preferred relationship's status
                //
                if ((GetNInt32Data(ColumnTitlePreferredRelID) ?? 0) > 0 && checkSpouse)
                {
                    // The spouse is the other person of the preferred relationship; the nested
                    // call passes false, so it checks neither that person's relatives nor recurses
                    // further.
                    var rel = _manager.NextDB.DbRelationshipManager.Get(GetNInt32Data(ColumnTitlePreferredRelID) ?? 0);

                    if (rel != null)
                    {
                        int relatedPersonId = 0;

                        if (this.ID.Equals(rel.Person1ID))
                        {
                            relatedPersonId = rel.Person2ID;
                        }
                        else
                        {
                            relatedPersonId = rel.Person1ID;
                        }
                        if (relatedPersonId != 0)
                        {
                            rc = _manager.Get(relatedPersonId).IsLiving(false);
                        }
                    }
                }
                //
                // try again, if not found check parents through the preferred child relationship
                //
                if (!rc && checkSpouse)
                {
                    // If the spouse gave no living result, the parents of the preferred child
                    // relationship are tried, Person1 first and then Person2; one living parent is
                    // enough.
                    IDbChildRelationship child = _manager.NextDB.DbChildRelationshipManager.GetPreferredChildRelationship(this);
                    if (child != null)
                    {

                        IDbRelationship rel = _manager.NextDB.DbRelationshipManager.Get(child.RelationshipId);
                        if (rel != null)
                        {
                            var person1 = rel.Person1ID;
                            var person2 = rel.Person2ID;
                            if (person1 != 0)
                            {
                                rc = _manager.Get(person1).IsLiving(false);
                            }
                            if (person2 != 0 && !rc)
                            {
                                rc = _manager.Get(person2).IsLiving(false);
                            }
                        }
                    }
                }
            }
            return rc;
        }

        IList<IDbWebLink> IDbPerson.WebLinks
        {
            get { return _manager.NextDB.DbWebLinkManager.GetWebLinks(this); }
        }

        IDbWebLink IDbPerson.CreateWebLink()
        {
            return _manager.NextDB.DbWebLinkManager.CreateWebLink(this);
        }

        bool IDbPerson.Remove(IDbWebLink webLink)
        {
            return _manager.NextDB.DbWebLinkManager.RemoveObject(webLink);
        }

        bool IDbPerson.HasPlaces()
        {
            // Searches this person's own facts for linked places first, then each relationship's
            // facts, stopping at the first hit.
            var parent = this as IDbPerson;

            bool rc = DbDataManager.NextDB.DbFactManager.HasFactsWithPlacesLinkedToObject(parent);

            if (!rc)
            {
                foreach (IDbRelationship rel in parent.Relationships)
                {
                    rc = DbDataManager.NextDB.DbFactManager.HasFactsWithPlacesLinkedToObject(rel);
                    if (rc) break;
                }
            }

            return rc;
        }

        #endregion

        #region Implementation of IDbMediaCounter

        IList<IDbMediaCounter> IDbMediaCounter.UpLinkedMediaCounterObjects
        {
            // A person has no upper-level media counters, so a new empty list is returned.
            get { return new List<IDbMediaCounter>(); }
        }

        int IDbMediaCounter.MediaDirectlyLinkedCount
        {
            // Media counts share one column: bits 0 to 15 hold direct links and bits 16 to 30
            // indirect links. Example: 0x00030005 reads as 5 direct and 3 indirect.
            get { return ((int)DataObject.Fields[ColumnTitleMediaLinkedCounts] & 0x00ffff); }
            // Keeps bits 16 to 30 and replaces the low 16 bits; setting 7 on 0x00030005 gives
            // 0x00030007, and a value above 65535 wraps, so 70000 becomes 4464. Bit 31 is cleared
            // on every write, and the record is not saved here.
            set { DataObject.Fields[ColumnTitleMediaLinkedCounts] = (0x7fff0000 & GetInt32Data(ColumnTitleMediaLinkedCounts)) | (value & 0x00ffff); }
        }

        int IDbMediaCounter.MediaIndirectlyLinkedCount
        {
            get { return (((int)DataObject.Fields[ColumnTitleMediaLinkedCounts] & 0x7fff0000) >> 16); }
            // Keeps the low 16 bits and stores the value, masked to 15 bits, in bits 16 to 30;
            // setting 0x8001 stores 1.
            set { DataObject.Fields[ColumnTitleMediaLinkedCounts] = (0x0000ffff & GetInt32Data(ColumnTitleMediaLinkedCounts)) | ((value & 0x7fff) << 16); }
        }

        int IDbMediaCounter.MediaLinkedCount
        {
            // Sum of the two packed fields; HasLinkedMedia below tests this sum.
            get { return ((IDbMediaCounter)this).MediaDirectlyLinkedCount + ((IDbMediaCounter)this).MediaIndirectlyLinkedCount; }
        }

        bool IDbMediaCounter.HasLinkedMedia
        {
            get { return (((IDbMediaCounter)this).MediaLinkedCount > 0); }
        }
        #endregion

        #region Implementation of IDbSourceCounter
        IList<IDbSourceCounter> IDbSourceCounter.UpLinkedSourceCounterObjects
        {
            get { return new List<IDbSourceCounter>(); }
        }

        int IDbSourceCounter.SourceCount
        {
            // The source count lives in the low 16 bits of LinkedCounts, the same layout as the
            // direct media count.
            get { return ((int)DataObject.Fields[ColumnTitleLinkedCounts] & 0x00ffff); }
            set
            {
                // Bits 16 to 30 are kept and the low 16 replaced; unlike the media counters this
                // setter saves the record at once, so the subtraction in IDbPerson.Remove(IDbFact)
                // is stored immediately.
                DataObject.Fields[ColumnTitleLinkedCounts] = (0x7fff0000 & GetInt32Data(ColumnTitleLinkedCounts)) | (value & 0x00ffff);
                Save();
            }
        }

        #endregion

        #region Implementation of IComparable

        int IComparable.CompareTo(object obj)
        {
            // Orders persons by their ToString text using culture-sensitive string comparison;
            // null or any non-person argument throws ArgumentException.
            var f = obj as IDbPerson;
            if (f != null)
            {
                return this.ToString().CompareTo(f.ToString());
            }
            else
            {
                StringBuilder msg = new StringBuilder();
                msg.AppendFormat("Object is not a(n) {0}", GetType().Name);
                throw new ArgumentException(msg.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Compares positions 26, 27 and 28 of two row arrays as strings, and all three must be
        /// equal. A null array yields null at every position, so two null arrays count as the same;
        /// an element that is not a string makes the cast throw.
        /// </summary>
        public static bool ArePersonNamesSame(object[] person1POD, object[] person2POD)
        {
            if ((string)person1POD?[26] ==
                (string)person2POD?[26])
            {
                if ((string)person1POD?[27] ==
                    (string)person2POD?[27])
                {
                    if ((string)person1POD?[28] ==
                        (string)person2POD?[28])
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

}
