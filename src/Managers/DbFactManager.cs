/*
 * Creates, reads and updates fact records. Each fact is tied to an owning data object by a
 * LinkID/LinkTableID pair and classified by a FactTypeID. Most lookups build parameterised SQL
 * filter strings and hand them either to the base data manager's query helpers or to the injected
 * fact provider, then turn the returned IDs or data objects into NextDbFact instances. Making a
 * fact preferred asks the provider to clear the flag on the owner's other facts of the same type,
 * then clears the flag on any cached copies. While importing without syncing, those resets are
 * queued instead: the list and counter created in OnBeginImporting are replayed and discarded in
 * OnEndImporting. Provider failures raised as DataIsNotAvailableException go to HandleException,
 * and the method falls back to an empty, null, false or zero result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers.Data;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Fact-specific manager on top of DbDataManager. The base class does the caching, querying and
    /// saving, driven by the provider and metadata overrides below. This class adds the rules for
    /// the Preferred flag and the bookkeeping that defers preferred resets during an import.
    /// </summary>
    public class DbFactManager : DbDataManager, IDbFactManager, IDbDataManager, IAlgorithmsOfDbFactManager, IExtendedDbFactManager, IDbFactManagerForRepors
    {
        #region Ctor and Properties

        /// <summary>
        /// _factProvider is assigned first because DataProvider and FactProvider both return it.
        /// OnProviderSetup runs last, once the provider and history builder are in place.
        /// </summary>
        public DbFactManager(IVelbelioDatabaseNext nextDB, IFactProvider factProvider)
            : base(nextDB)
        {
            _factProvider = factProvider;
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbFactManager>();

            OnProviderSetup(_factProvider);
        }

        /// <summary>
        /// Gives the base manager the fact provider for all its generic object queries, inserts and
        /// saves.
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            get { return FactProvider; }
        }

        /// <summary>
        /// Get SQLite Fact provider for the loaded DB
        /// </summary>
        public IFactProvider FactProvider
        {
            get { return _factProvider; }
        }

        /// <summary>
        /// Table description the base manager uses for fact rows.
        /// </summary>
        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Fact; }
        }

        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                // OnSaved must run when the base needs it or when anything has subscribed to
                // FactSaved. Without the subscriber check, FactSaved handlers would not fire when
                // the base has no reason of its own.
                return base.HaveOnSavedToBeCalled || (FactSaved != null);
            }
        }

        /// <summary>
        /// Triggers <see cref="EventHandler">OnSaved</see> event
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnSaved(DataEventArgs e)
        {
            // Base handling runs before FactSaved subscribers are notified.
            base.OnSaved(e);

            if (FactSaved != null)
            {
                FactSaved(this, e);
            }
        }

        protected override IDbDataObject CreateDbDataObject(DF.DataObjects.IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Wraps a raw provider data object in a NextDbFact bound to this manager. It is shared by
        /// the base-class override and by the undocumented-facts report method.
        /// </summary>
        private NextDbFact CreateDbDataObjectImpl(DF.DataObjects.IDataObject ido)
        {
            return new NextDbFact(ido, this);
        }
        #endregion

        /// <summary>
        /// Create a new fact with the same properties as the source fact, but with a new fact type ID
        /// </summary>
        public IDbFact CreateFactByOriginalWithNewFactType(IDbFact src, int factTypeId)
        {
            // Only NextDbFact sources can be copied, because their underlying field dictionary is
            // read. Any other implementation, or null, returns null.
            var sourceFact = src as NextDbFact;
            if (sourceFact != null)
            {
                // Collects every field key of the source row so the whole row can be cloned.
                var sourceFactFieldKeys = new List<string>();
                for (int i = 0; i < sourceFact.DataObject.KeysCount; i++)
                {
                    sourceFactFieldKeys.Add(sourceFact.DataObject.KeyForIndex(i));
                }

                var fieldValueMapping = new Dictionary<string, object>();
                // ID is left out so the inserted row does not reuse the source's ID. Every other
                // value is copied unchanged, including LinkID and LinkTableID, so the copy stays
                // on the same owner.
                foreach (var key in sourceFactFieldKeys.Where(k => k != "ID"))
                {
                    fieldValueMapping[key] = sourceFact.DataObject.Fields[key];
                }


                // The copied Preferred value survives only when the source is preferred and its
                // owner has no preferred fact of the target type yet. In every other case it is
                // forced to false. Example: a preferred source copied to a type the owner already
                // has a preferred fact for gets Preferred = false.
                bool needResetPreferred = false;
                if (src.IsPreferred)
                {
                    var associatedObject = GetAssociatedObject(src);
                    if (GetFactPreferred(associatedObject, factTypeId) == null)
                    {
                        needResetPreferred = true;
                    }
                }

                // A single timestamp is used for both CreateDate and UpdateDate, so the two match
                // exactly.
                var currentDate = DateTimeProvider.Instance.CurrentUTC;

                if (!needResetPreferred)
                {
                    fieldValueMapping["Preferred"] = false;
                }

                fieldValueMapping["FactTypeID"] = factTypeId;
                fieldValueMapping["CreateDate"] = currentDate;
                fieldValueMapping["UpdateDate"] = currentDate;
                // The copy is stamped with the current sync version rather than the source's.
                fieldValueMapping["SyncVersion"] = NextDB.SyncVersionManager.Version;
                                
                // The plain field mapping is converted and wrapped into the dictionary shape
                // InsertNewDataObject expects.
                var podData = ConvertToPOD(fieldValueMapping);
                var data = CreateObjectDictionary(podData);

                var result = InsertNewDataObject<IDbFact>(data);
                return result;
            }
            return null;
        }

        /// <summary>
        /// create a new fact with the defined id. if id == 0, the id will be generated by the sql engine
        /// and you can retrieve the new ID via CmdGetLastId()
        /// </summary>
        /// <param name="dataObject">The data object (person, relationship) related to the fact.</param>
        /// <param name="id">The id of the fact.</param>
        /// <param name="factTypeId">The id of the fact's type.</param>
        /// <returns>the new IDbFact object</returns>
        public IDbFact CreateFact(IDbDataObject dataObject, int id, int factTypeId)
        {
            // The public overload always creates a non-preferred fact. Preferred facts go through
            // CreateFactPreferred.
            return CreateFact(dataObject, id, factTypeId, false);
        }

        /// <summary>
        /// create a new fact with the defined id. if id == 0, the id will be generated by the sql engine
        /// and you can retrieve the new ID via CmdGetLastId()
        /// </summary>
        private IDbFact CreateFact(IDbDataObject dataObject, int id, int factTypeId, bool preferred)
        {
            #region Insert
            IDictionary<string, object> data = new Dictionary<string, object>();

            // Add time stamp
            var currentDate = DateTimeProvider.Instance.CurrentUTC;

            // With id 0 the ID key is omitted entirely, which lets the engine assign one.
            if (id != 0)
            {
                data["ID"] = id;
            }
            // Owner identity: LinkID is the owner's ID and LinkTableID comes from the owner's
            // table metadata. Queries elsewhere in this manager filter on exactly this pair.
            data["LinkID"] = dataObject.ID;
            data["LinkTableID"] = dataObject.Table.LinkTableID;
            data["FactTypeID"] = factTypeId;
            data["Private"] = false;
            data["Preferred"] = preferred;
            // New facts start with no linked media or sources.
            data["MediaLinkedCounts"] = 0;
            data["SourceLinkedCounts"] = 0;
            data["CreateDate"] = currentDate;
            data["UpdateDate"] = currentDate;
            data["SyncVersion"] = NextDB.SyncVersionManager.Version;
            data["UID"] = string.Empty;

            return InsertNewDataObject<IDbFact>(data);
            #endregion
        }
        /// <summary>
        /// Create preferred fact and reset other preferred facts for the same dataObject
        /// </summary>
        public IDbFact CreateFactPreferred(IDbDataObject dataObject, int factTypeId, bool firstFactOfType, int factId = 0)
        {
            IDbFact result;

            // When the caller passes firstFactOfType, no reset query runs at all. The new fact is
            // still created with Preferred = true.
            if (!firstFactOfType)
            {
                // True outside an import, and also during a sync even if Importing is set. The
                // provider resets the flag for the owner's facts of this type and returns the IDs
                // it touched. Only copies already in the cache get their in-memory flag cleared;
                // they are not saved here.
                if (!Importing || Syncing)
                {
                    // setting preferred up for the persons fact
                    var affectedFactIDList = FactProvider.ResetPreferredFlag(dataObject.ID, dataObject.Table.LinkTableID, factTypeId);
                    foreach (long id in affectedFactIDList)
                    {
                        var fact = (IDbFact)GetCached((int)id);
                        if (fact != null)
                        {
                            if (fact.IsPreferred)
                            {
                                ((NextDbFact)fact).Preferred = false;
                            }
                        }
                    }
                }
            }

            result = null;
            // Both branches create the fact the same way. The import branch also queues a deferred
            // reset that spares the new fact and starts its counter at 0, which OnEndImporting
            // reads.
            if (!Importing || Syncing)
            {
                result = CreateFact(dataObject, factId, factTypeId, true);
            }
            else
            {
                result = CreateFact(dataObject, factId, factTypeId, true);
                // result.ID is read here, so the insert must have returned a fact.
                _importDefferedPrefferedFact.Add(new FactToResetInfo()
                {
                    linkID = dataObject.ID,
                    linkTableID = dataObject.Table.LinkTableID,
                    factTypeID = factTypeId,
                    ignoredFact = result.ID
                });
                _importAffectedPrefferedFactIDsCounter[result.ID] = 0;
            }
            return result;
        }

        /// <summary>
        /// Retrieve a fact with the given id.
        /// </summary>
        /// <param name="id">the fact id</param>
        /// <returns>an IDbFact object or null if not found</returns>
        public IDbFact Get(int id)
        {
            return (IDbFact)GetDataObject(id);
        }

        public IDbFact InsertObject(object[] data)
        {
            return (IDbFact)InsertDataObject(data);
        }

        public bool SaveObject(IDbFact dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbFact dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public IList<IDbFact> GetAllFactsOfType(int factType)
        {
            // Produces the filter "FactTypeID=?" with the type bound as the only argument.
            string filter = string.Format("{0}=?", "FactTypeID");
            return GetObjectsByFilter<IDbFact>(filter, factType);
        }

        public bool PersonHasAKA(int id)
        {
            // result stays null if the provider throws, so a failed lookup reports false.
            IList<long> result = null;

            try
            {
                // Fact Type ID equals 46 and LinkTableID 5 = Bio Fact where Person is theLinked Record, Text is not null AND not empty, limit by 1
                var importingOrSyncing = NextDB.Importing || NextDB.Syncing;

                result = FactProvider.GetIdOfObjectsByFilter("FactTypeID = 46 AND LinkID = ? AND LinkTableID = 5 AND Text IS NOT NULL AND Text <> '' LIMIT 1", importingOrSyncing, id);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            if (result != null && result.Count > 0)
            { return true; }
            return false;
        }

        public IEnumerable<int> PeopleWithAKA
        {
            get
            {
                // Never returns null: both a null provider answer and a provider exception end as
                // an empty list. Long IDs are narrowed to int.
                IList<int> result = null;

                try
                {
                    var allAkaFacts = FactProvider.GetAkaFactIDList();
                    if (allAkaFacts != null)
                    {
                        result = allAkaFacts.Select(x => (int)x).ToList();
                    }
                }
                catch (DataIsNotAvailableException e)
                {
                    HandleException(e);
                }

                if (result == null)
                {
                    result = new List<int>();
                }

                return result;
            }
        }

        #region GetFacts methods

        public IList<IDbFact> GetFacts(IDbDataObject dataObject, params int[] factTypeId)
        {
            // A call with no extra arguments binds to the parameterless overload below, so this
            // exception only fires when an empty array is passed explicitly.
            if (factTypeId.Length == 0)
            {
                throw new ArgumentException("factTypeId must be passed");
            }

            return GetFacts(dataObject.ID, dataObject.Table.LinkTableID, factTypeId);
        }

        public IList<IDbFact> GetFacts(IDbDataObject dataObject)
        {
            // Matches on both owner columns, returning facts of every type.
            return GetAll<IDbFact>(new KeyValuePair<string, object>("LinkID", dataObject.ID),
                    new KeyValuePair<string, object>("LinkTableID", dataObject.Table.LinkTableID));
        }

        public int GetFactCount(IDbDataObject dataObject)
        {
            // The base count is narrowed to int.
            return (int)GetNumberOfObjectsByFilter("LinkId = ? AND LinkTableId = ?", dataObject.ID, dataObject.Table.LinkTableID);
        }


        public int GetFactCount(IDbDataObject dataObject, params int[] factTypeId)
        {
            // Same rule as the GetFacts overload: an explicitly empty type array is rejected.
            if (factTypeId.Length == 0)
            {
                throw new ArgumentException("factTypeId must be passed");
            }

            // Item1 is the filter text and Item2 its positional arguments; see
            // GenerateQueryEssentials.
            var queryEssentials = GenerateQueryEssentials(dataObject.ID, dataObject.Table.LinkTableID, factTypeId);
            return (int)GetNumberOfObjectsByFilter(queryEssentials.Item1, queryEssentials.Item2);
        }
        /// <summary>
        /// The owner is given explicitly rather than read from the fact's LinkId. The fact's own ID
        /// is passed so the provider reset spares it. Cached copies of the other facts only get
        /// their in-memory flag cleared; unlike the single-argument overload, they are not saved
        /// here. Always returns true.
        /// </summary>
        public bool SetFactPreferred(IDbDataObject dataObject, IDbFact fact)
        {
            if (!Importing || Syncing)
            {
                // setting preferred up for the persons fact
                var affectedFactIDList = FactProvider.ResetPreferredFlag(dataObject.ID, dataObject.Table.LinkTableID, fact.FactTypeId, fact.ID);
                foreach (long id in affectedFactIDList)
                {
                    var otherFact = (IDbFact)GetCached((int)id);
                    if (otherFact != null)
                    {
                        if (otherFact.IsPreferred)
                        {
                            ((NextDbFact)otherFact).Preferred = false;
                        }
                    }
                }
            }
            else
            {
                // Import path: queue a reset that will run when the import ends.
                _importDefferedPrefferedFact.Add(new FactToResetInfo()
                {
                    linkID = dataObject.ID,
                    linkTableID = dataObject.Table.LinkTableID,
                    factTypeID = fact.FactTypeId,
                    ignoredFact = fact.ID
                });
                // The first queueing sets the counter to 0, and each later one in the same import
                // increments it. A count above 0 makes OnEndImporting rewrite the flag in storage.
                if (_importAffectedPrefferedFactIDsCounter.ContainsKey(fact.ID))
                {
                    _importAffectedPrefferedFactIDsCounter[fact.ID]++;
                }
                else
                {
                    _importAffectedPrefferedFactIDsCounter[fact.ID] = 0;
                }
            }

            // The target fact is marked and saved on both paths.
            fact.IsPreferred = true;
            fact.Save();

            return true;
        }

        /// <summary>
        /// Get the collection of preferred facts of the passed type for the passed db Data object.
        /// </summary>
        /// <param name="dataObject">The data object to get the facts for.</param>
        /// <param name="factTypeId">The id of the facts' type to retrieve.</param>
        /// <returns>The fact to be retrieved.</returns>
        public IDbFact GetFactPreferred(IDbDataObject dataObject, int factTypeId)
        {
            // Returns null while storage is closed.
            IDbFact fact = null;

            if (NextDB.Storage.IsOpen)
            {
                var person = dataObject as IDbPerson;

                // For persons, some types are read straight from the person's own fact-ID
                // properties. For example, factTypeId 2 resolves through Get(person.BirthFactId).
                if (person != null)
                {
                    switch (factTypeId)
                    {
                        case 1:
                            fact = Get((person).NameFactId);
                            break;
                        case 48:
                            fact = Get((person).SexFactId);
                            break;
                        case 2:
                            fact = Get((person).BirthFactId);
                            break;
                        case 3:
                            fact = Get(((IDbPerson)person).DeathFactId);
                            break;
                        case 4:
                            fact = Get(((IDbPerson)person).MarriageFactId);
                            break;
                    }
                }

                // Falls back to a query when the owner is not a person, the type is not one of the
                // switch cases, or the person's property did not resolve to a fact. The query asks
                // for a row of this owner and type with Preferred = 1.
                if (fact == null)
                {
                    fact = GetObjectByFilter<IDbFact>("LinkId = ? AND LinkTableId = ? AND Preferred = 1 AND FactTypeId = ?", dataObject.ID, dataObject.Table.LinkTableID, factTypeId);
                }
            }
            return fact;
        }

        public bool SetFactPreferred(IDbFact fact)
        {
            // An already preferred fact returns at once, with no reset and no save.
            if (fact.IsPreferred)
            {
                return true;
            }

            // The owner comes from the fact's own LinkId and TableId. In this overload, cached
            // copies of the other facts are both cleared and saved.
            if (!Importing || Syncing)
            {
                // setting preferred up for the persons fact
                var affectedFactIDList = FactProvider.ResetPreferredFlag(fact.LinkId, fact.TableId, fact.FactTypeId, fact.ID);
                foreach (long id in affectedFactIDList)
                {
                    var otherFact = (IDbFact)GetCached((int)id);
                    if (otherFact != null)
                    {
                        if (otherFact.IsPreferred)
                        {
                            ((NextDbFact)otherFact).Preferred = false;
                            otherFact.Save();
                        }
                    }
                }
            }
            else
            {
                // Same queueing and counter rule as the two-argument overload.
                _importDefferedPrefferedFact.Add(new FactToResetInfo()
                {
                    linkID = fact.LinkId,
                    linkTableID = fact.TableId,
                    factTypeID = fact.FactTypeId,
                    ignoredFact = fact.ID
                });
                if (_importAffectedPrefferedFactIDsCounter.ContainsKey(fact.ID))
                {
                    _importAffectedPrefferedFactIDsCounter[fact.ID]++;
                }
                else
                {
                    _importAffectedPrefferedFactIDsCounter[fact.ID] = 0;
                }
            }

            ((NextDbFact)fact).Preferred = true;
            fact.Save();

            return true;
        }

        /// <summary>
        /// Builds an owner filter with an OR group over the types, plus the matching argument
        /// array. Example: types {2, 3} give "LinkId = ? AND LinkTableId = ? AND (FactTypeID=? OR
        /// FactTypeID=?)" with arguments [linkID, linkTableID, 2, 3].
        /// </summary>
        private Tuple<string, object[]> GenerateQueryEssentials(int linkID, int linkTableID, params int[] factTypeIDs)
        {
            var queryPortion = factTypeIDs.Aggregate(new StringBuilder(),
                                                     (accum, factTypeIDVal) =>
                                                     {
                                                         accum.AppendFormat("{0}=? OR ", "FactTypeID", factTypeIDVal);
                                                         return accum;
                                                     },
                                                     accum =>
                                                     {
                                                         if (accum.Length > 0)
                                                         {
                                                             // Removes the trailing " OR " (4 characters) left by
                                                             // the last type. It is skipped for an empty array,
                                                             // where nothing was appended.
                                                             accum.Remove(accum.Length - 4, 4);
                                                         }

                                                         return accum.ToString();
                                                     });

            string filter = null;

            // With no types, the type group is dropped and only the two owner placeholders remain.
            if (queryPortion.Length > 0)
            {
                filter = string.Format("LinkId = ? AND LinkTableId = ? AND ({0})", queryPortion);
            }
            else
            {
                filter = "LinkId = ? AND LinkTableId = ?";
            }

            // Argument order must match placeholder order: the owner ID, then the table ID, then
            // each type in the order given. Array.Copy boxes each int into the object array.
            object[] filterArgs = new object[2 + factTypeIDs.Length];
            filterArgs[0] = linkID;
            filterArgs[1] = linkTableID;
            Array.Copy(factTypeIDs, 0, filterArgs, 2, factTypeIDs.Length);
            return new Tuple<string, object[]>(filter, filterArgs);
        }

        /// <summary>
        /// Shared by the public GetFacts overload. An empty type array here returns all facts of
        /// the owner.
        /// </summary>
        protected IList<IDbFact> GetFacts(int linkID, int linkTableID, params int[] factTypeIDs)
        {
            var queryEssentials = GenerateQueryEssentials(linkID, linkTableID, factTypeIDs);
            return GetObjectsByFilter<IDbFact>(queryEssentials.Item1, queryEssentials.Item2);
        }
        #endregion

        #region GetFacts for multi objects methods

        public IDictionary<int, IEnumerable<IDbFact>> GetFactsForPeople(IList<int> peopleIds, IList<int> factTypeIds = null, bool onlyPreferred = false)
        {
            Dictionary<int, IEnumerable<IDbFact>> result = new Dictionary<int, IEnumerable<IDbFact>>();
            // The provider answers with person IDs mapped to fact IDs. The type list and preferred
            // switch pass through unchanged, including a null type list.
            var allFactObjects = FactProvider.GetFactsForPeople(peopleIds, factTypeIds, onlyPreferred);
            foreach (var entry in allFactObjects)
            {
                // Each ID is resolved through Get and the list is materialised right away, so
                // callers get loaded facts rather than a deferred query.
                var selectedFacts = entry.Value.Select(Get<IDbFact>).ToList();
                result.Add(entry.Key, selectedFacts);
            }

            return result;
        }

        public IDictionary<int, IEnumerable<IDbFact>> GetFactsForRelationships(IList<int> relationshipsIds, IList<int> factTypeIds = null, bool onlyPreferred = false)
        {
            Dictionary<int, IEnumerable<IDbFact>> result = new Dictionary<int, IEnumerable<IDbFact>>();
            // Same conversion as GetFactsForPeople, keyed by relationship ID.
            var allFactObjects = FactProvider.GetFactsForRelationships(relationshipsIds, factTypeIds, onlyPreferred);
            foreach (var entry in allFactObjects)
            {
                var selectedFacts = entry.Value.Select(Get<IDbFact>).ToList();
                result.Add(entry.Key, selectedFacts);
            }

            return result;
        }
        #endregion

        public IList<int> GetFactIDs(IDbDataObject dataObject)
        {
            // Returns IDs only, without loading any fact objects.
            return GetIdOfObjectsByFilter("LinkId = ? AND LinkTableId = ?", dataObject.ID, dataObject.Table.LinkTableID);
        }

        public ICollection<int> GetFactsAssociatedWithSource(int sourceId)
        {
            // Starts as an empty list, so a null provider answer or an exception yields an empty
            // collection.
            IList<int> result = new List<int>();
            try
            {
                var factIds = FactProvider.GetFactsAssociatedWithSource(sourceId);
                if (factIds != null)
                {
                    result = factIds.Select(c => (int)c).ToList();
                }
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            return result;
        }

        public int? GetAssociatedRelationship(int factId)
        {
            // Null both when the provider finds no relationship and when it throws.
            int? result = null;

            try
            {
                long? relId = FactProvider.GetAssociatedRelationship(factId);
                if (relId.HasValue)
                {
                    result = (int)relId.Value;
                }
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            return result;
        }


        /// <summary>
        /// Add a place object to a fact object
        /// </summary>
        /// <param name="place">the place object</param>
        /// <param name="fact">the fact object</param>
        /// <returns></returns>
        public bool AddPlace(IDbPlace place, IDbFact fact)
        {
            // Re-points the fact's owner link to the place, replacing its previous owner, and
            // saves at once. Always returns true.
            fact.LinkId = place.ID;
            fact.TableId = NextDbPlaceMetaData.Table.LinkTableID;
            fact.Save();

            return true;
        }

        public IDbDataObject GetAssociatedObject(IDbFact fact)
        {
            if ((fact != null) && (fact.LinkId > 0))
            {
                // The stored TableId is cast to NextDbUtil.TableID to pick the owning manager. A
                // null fact, or a LinkId of 0 or less, yields null.
                var linkObjManager = NextDB.ManagerByID((NextDbUtil.TableID)(fact.TableId));
                var linkObj = linkObjManager.GetDataObject(fact.LinkId);
                return linkObj;
            }

            return null;
        }

        public bool AddFact(IDbDataObject dataObject, IDbFact fact)
        {
            // Moves the fact to the given owner and saves straight away. Always returns true.
            fact.LinkId = dataObject.ID;
            fact.TableId = dataObject.Table.LinkTableID;
            fact.Save();

            return true;
        }

        /// <summary>
        /// One type list shared by IsDeathRelatedFact and HasDeathRelatedFact, so both agree on
        /// which types count.
        /// </summary>
        private static readonly int[] _deathRelatedFactTypes = new int[] { 20, 13, 31, 57 };
        public bool IsDeathRelatedFact(int factTypeId)
        {
            return _deathRelatedFactTypes.Contains(factTypeId);
        }

        public bool HasDeathRelatedFact(IDbPerson person)
        {
            // The limit flag adds LIMIT 1 to the whole query, so at most one ID comes back. That
            // is enough for this existence check.
            var ids = GetPersonRelatedFactListByArrayOfTypes(person, _deathRelatedFactTypes, true);
            return ids != null && ids.Count > 0;
        }

        public bool HasAnyDeathFact(IDbPerson person)
        {
            // There is no limit here, so every matching ID is fetched before Any is tested.
            var ids = GetPersonRelatedFactListByArrayOfTypes(person, new int[] { 3 });
            if (ids == null)
            {
                return false;
            }
            return ids.Any();
        }

        public bool HasAnyBirthFact(IDbPerson person)
        {
            var ids = GetPersonRelatedFactListByArrayOfTypes(person, new int[] { 2 });
            if (ids == null)
            {
                return false;
            }
            return  ids.Any();
        }


        public bool HasRelatedEmailFacts(IDbPerson person, Predicate<string> emailChecker)
        {
            // Without a checker, any fact of this type counts. With a checker, facts are loaded
            // one at a time and the loop stops at the first whose Text passes.
            var ids = GetPersonRelatedFactListByArrayOfTypes(person, new int[] { 50 });
            var result = ids != null && ids.Count > 0;

            if (result && emailChecker != null)
            {
                result = false;
                foreach (var id in ids)
                {
                    var fact = Get(id);
                    if (emailChecker(fact.Text))
                    {
                        result = true; break;
                    }
                }
            }

            return result;
        }

        IList<int> GetPersonRelatedFactListByArrayOfTypes(IDbPerson person, int[] relatedFactTypes, bool isLimit1ByEachType = false)
        {
            StringBuilder where = new StringBuilder();
            where.AppendFormat("LinkID = ? AND LinkTableID = ? AND FactTypeID IN ({0})", string.Join(",", relatedFactTypes));
            if (isLimit1ByEachType)
            {
                where.Append(" LIMIT 1");
            }
            // The table ID is always the person table's, so only facts owned directly by the
            // person match. Relationship facts do not.
            return GetIdOfObjectsByFilter(where.ToString(), person.ID, NextDbPersonMetaData.Table.LinkTableID);
        }
        public bool ClearFactPreferred(IDbDataObject dataObject, int factTypeId)
        {
            // Clears and saves each preferred fact of the type one by one. There is no
            // provider-level reset and no import deferral. Always returns true.
            foreach (IDbFact fact in GetFacts(dataObject, factTypeId))
            {
                if (fact.IsPreferred)
                {
                    ((NextDbFact)fact).Preferred = false;
                    fact.Save();
                }
            }

            return true;
        }

        public IList<IDbFact> GetPreferredFacts(IDbDataObject dataObject)
        {
            // Preferred facts of every type for the owner.
            var filter = "LinkId = ? AND LinkTableId = ? AND Preferred = 1";
            return GetObjectsByFilter<IDbFact>(filter, dataObject.ID, dataObject.Table.LinkTableID);
        }



        public IList<IDbFact> GetAssociatedFacts(IDbPlace place)
        {
            // Matches on the PlaceID column, which is separate from the LinkID owner link that
            // AddPlace sets.
            return GetAll<IDbFact>(new KeyValuePair<String, Object>("PlaceID", place.ID));
        }

        public int GetAssociatedWithPlaceFactsCount(int placeID)
        {
            // The ID > 0 term leaves out rows with non-positive IDs from the count.
            return (int)GetNumberOfObjectsByFilter("ID > 0 AND PlaceID = ?", placeID);

        }

        public IList<IDbFact> GetAssociatedFacts(IDbSource source)
        {
            var result = new List<IDbFact>();
            var manager = NextDB.DbFactManager;

            // Goes through NextDB.DbFactManager rather than this instance. IDs that do not resolve
            // to a fact are skipped.
            var factIdOfFactAssociatedWithSource = manager.GetFactsAssociatedWithSource(source.ID);
            foreach (int factID in factIdOfFactAssociatedWithSource)
            {
                IDbFact fact = manager.Get(factID);
                if (fact != null)
                {
                    result.Add(fact);
                }
            }

            return result;
        }

        public ISet<long> GetFactIDsAssociatedWithPerson(IDbPerson person)
        {
            // A set, so a fact ID returned by more than one query is counted once.
            HashSet<long> result = new HashSet<long>();
            try
            {
                var importingOrSyncing = NextDB.Importing || NextDB.Syncing;
                var assocSet = FactProvider.GetIdOfObjectsByFilter("LinkID = ? AND LinkTableID = ?", importingOrSyncing, person.ID, person.Table.LinkTableID);

                if (assocSet != null)
                {
                    foreach (var v in assocSet)
                    {
                        result.Add(v);
                    }
                }
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            // Adds the facts owned by each of the person's relationships. Each query has its own
            // try, so a failure for one relationship does not stop the rest.
            foreach (IDbRelationship relationship in person.Relationships)
            {
                try
                {
                    var importingOrSyncing = NextDB.Importing || NextDB.Syncing;
                    var assocSet = FactProvider.GetIdOfObjectsByFilter("LinkID = ? AND LinkTableID = ?", importingOrSyncing, relationship.ID, relationship.Table.LinkTableID);

                    if (assocSet != null)
                    {
                        foreach (var v in assocSet)
                        {
                            result.Add(v);
                        }
                    }
                }
                catch (DataIsNotAvailableException e)
                {
                    HandleException(e);
                }
            }

            return result;
        }

        public int GetFactCountAssociatedWithPersons(IList<int> personList)
        {
            int count = 0;
            try
            {
                // IDs are widened to long for the provider. The count is 0 if the provider throws.
                count = (int)FactProvider.GetFactCountAssociatedWithPersons(personList.Select(i => (long)i).ToList());
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            return count;
        }

        public bool HasFactsWithPlacesLinkedToObject(IDbDataObject dataObject)
        {
            bool result = false;
            try
            {
                // False when the provider throws.
                result = FactProvider.HasFactsWithPlacesLinkedToObject(dataObject.ID, dataObject.Table.LinkTableID);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            return result;
        }

        public IEnumerable<IDbFact> EnumerateAllObjects()
        {
            var allObjects = DataProvider.EnumerateAllObjects(false);
            // The wrapper converts each raw object through Get as it is iterated, not up front.
            return new DbObjectsEnumerable<IDbFact>(allObjects, Get<IDbFact>);
        }

        public void FilterAndProcess(Action<IDbFact> action, string sqlFilter, params object[] parameters)
        {
            FilterAndProcess<IDbFact>(action, sqlFilter, parameters);
        }

        public IDictionary<string, int> GetFactDescriptions(int[] excludeFactTypes)
        {
            // Ordinal comparison, so descriptions that differ only in case are counted separately.
            IDictionary<string,int> result = new Dictionary<string,int>(StringComparer.Ordinal);
            Action<string, int> action = (text, count) =>
            {
                if (!result.ContainsKey(text))
                {
                    result.Add(text, count);
                }
                else
                {
                    // The provider may report the same text more than once; the counts are added
                    // together.
                    result[text] += count;
                }
            };

            var query = String.Empty;
            if ((excludeFactTypes != null) && excludeFactTypes.Length > 0)
            {
                // One placeholder per excluded type. Example: {1, 2} gives "FactTypeID NOT IN
                // (?,?)" with the two types bound as boxed arguments.
                var whereTemplate = string.Join(",", Enumerable.Repeat('?', excludeFactTypes.Length).ToArray());
                query = String.Format("FactTypeID NOT IN ({0})", whereTemplate);
                FactProvider.ProcessFactDescription(action, query, excludeFactTypes.Cast<object>().ToArray());
            }
            else
            {
                // With nothing excluded, a null filter and no arguments are passed.
                FactProvider.ProcessFactDescription(action, null, new object[0]);
            }

            // The returned dictionary is sorted by description in ordinal order.
            var sortedResult = new SortedDictionary<string, int>(result, StringComparer.Ordinal);
            return sortedResult;
        }

        public IList<Tuple<IDbPerson, IDbFact>> GetPersonsFactsForPlace(IEnumerable<long> placeIds)
        {
            var personManager = NextDB.DbPersonManager;

            // Each provider pair of person ID and fact ID is resolved to loaded objects. The list
            // is built eagerly.
            return FactProvider.GetPeopleAndFactsForPlace(placeIds).Select(t =>
                {
                    var person = personManager.Get((int)t.Item1);
                    var fact = Get((int)t.Item2);
                    return Tuple.Create(person, fact);
                }).ToList();
        }
         

        public IEnumerable<int> GetFactIdsByPlaceId(int placeId)
        {
            // The Select is lazy, so the narrowing to int happens when the caller enumerates.
            return _factProvider.GetFactIdsByPlaceId(placeId).Select(factId => (int) factId);
        }

        public IEnumerable<int> GetFactIdsByNoteId(int noteId)
        {
            return _factProvider.GetFactIdsByNoteId(noteId).Select(factId => (int)factId);
        }

        public IList<Tuple<int, string>> GetFactInfoForSpellCheck()
        {
            // Fact IDs are narrowed to int; the string item is kept as is.
            return FactProvider.GetFactInfoForSpellCheck().Select(x => new Tuple<int, string>((int)x.Item1, x.Item2)).ToList();
        }

        public IList<IDbFact> GetAll()
        {
            return GetAll<IDbFact>();
        }

        #region Override Methods

        protected override void OnBeginImporting()
        {
            base.OnBeginImporting();

            // Fresh deferral state for each import. The preferred methods write to it whenever
            // Importing is set and Syncing is not.
            _importDefferedPrefferedFact = new List<FactToResetInfo>();
            _importAffectedPrefferedFactIDsCounter = new Dictionary<int, int>();
        }

        protected override void OnEndImporting(bool bCanceled = false)
        {
            // The base runs its end-of-import handling before the queued resets are replayed.
            base.OnEndImporting(false);

            // A cancelled import discards the queue without replaying it.
            if (!bCanceled)
            {
                // Each entry replays the provider reset for its owner and type, sparing the queued
                // fact, and clears the flag on cached copies of the affected facts. A fact queued
                // several times is replayed once per entry.
                foreach (var v in _importDefferedPrefferedFact)
                {
                    var fenfoct = v;

                    var affected = FactProvider.ResetPreferredFlag(fenfoct.linkID, fenfoct.linkTableID, fenfoct.factTypeID, fenfoct.ignoredFact);
                    foreach (var affectedFactID in affected)
                    {
                        var fact = (IDbFact)GetCached((int)affectedFactID);
                        if (fact != null)
                        {
                            if (fact.IsPreferred)
                            {
                                ((NextDbFact)fact).Preferred = false;
                            }
                        }
                    }
                    // here counter > 0 means that fact wes saved twice during import process - timeline 2 and timeline 3
                    // in this the preferred flag has to be reseted at db level cuz at UI level it is already reseted for affected fact
                    if (_importAffectedPrefferedFactIDsCounter[fenfoct.ignoredFact.Value] > 0)
                    {
                        FactProvider.SetPreferredFlag(fenfoct.ignoredFact.Value);
                    }

                    // Makes sure the cached copy of the spared fact shows it as preferred in
                    // memory.
                    var currentFact = (IDbFact)GetCached(fenfoct.ignoredFact.Value);
                    if (currentFact != null)
                    {
                        if (!currentFact.IsPreferred)
                        {
                            ((NextDbFact)currentFact).Preferred = true;
                        }
                    }
                }
            }


            // Clearing and nulling run whether or not the import was cancelled.
            _importDefferedPrefferedFact.Clear();
            _importDefferedPrefferedFact = null;
            _importAffectedPrefferedFactIDsCounter = null;
        }

        #endregion

        public IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForPeople(IList<int> peopleFilter, bool amongPreferedFactsOnly)
        {
            IList< FindFactAndCitationsForPersonSearchResult> result = null;
            try
            {
                // Person IDs are widened to long. Each provider triple is narrowed into FactID,
                // CitataionID and PersonID, in that order.
                result =  FactProvider.FindFactAndCitationsForPeople(peopleFilter.Select(iVal => (long)iVal).ToList(),
                                            amongPreferedFactsOnly,
                                            true).Select(dfItem => new FindFactAndCitationsForPersonSearchResult()
                                            {
                                                FactID = (int)dfItem.Item1,
                                                CitataionID = (int)dfItem.Item2,
                                                PersonID = (int)dfItem.Item3
                                            }).ToList();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                // A provider failure yields an empty list rather than null.
                result = new List<FindFactAndCitationsForPersonSearchResult>();
            }

            return result;
        }

        public IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForRelationships(IList<int> peopleFilter, bool amongPreferedFactsOnly)
        {
            IList<FindFactAndCitationsForPersonSearchResult> result = null;
            
            try
            {
                // Same shape as FindFactAndCitationsForPeople, but sent to the relationship query.
                result = FactProvider.FindFactAndCitationsForRelationships(peopleFilter.Select(iVal => (long)iVal).ToList(),
                                                                           amongPreferedFactsOnly,
                                                                           true).Select(dfItem => new FindFactAndCitationsForPersonSearchResult()
                                                                           {
                                                                               FactID = (int)dfItem.Item1,
                                                                               CitataionID = (int)dfItem.Item2,
                                                                               PersonID = (int)dfItem.Item3
                                                                           }).ToList();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                result = new List<FindFactAndCitationsForPersonSearchResult>();
            }


            return result;
        }
        
        public Tuple<int, int> FindFactsByRegexp(string regexp, int rowId)
        {
            Tuple<int, int> result = null;

            try
            {
                // Returns the provider's pair narrowed to ints. The result is null when nothing
                // matches or the provider throws.
                var factPt = FactProvider.FindFactsByRegexp(regexp, rowId);
                if (factPt != null)
                {
                   return new Tuple<int, int>((int)factPt.Item1 , ((int)factPt.Item2));
                }
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            return result;
        }

        public IEnumerable<Tuple<int, IDbFact>> GetPersonFactsForUnDocumentedFactsReport(IEnumerable<int> personIds, bool preferredOnly)
        {
            // Only providers that also implement the report interface can answer. For any other
            // provider the result is an empty list.
            var kek = FactProvider as DF.SQLiteImpl.DataObjectProvider.IFactProviderForReports;
            // The Select is lazy, so each raw data object is wrapped into a NextDbFact only as the
            // caller enumerates.
            var result = kek?.GetPersonFactsForUnDocumentedFactsReport(personIds, preferredOnly).Select(t =>
            {
                var fact = CreateDbDataObjectImpl(t.Item2);
                return Tuple.Create(t.Item1, (IDbFact) fact);
            });

            if (result == null)
            {
                result = new List<Tuple<int, IDbFact>>();
            }
            return result;
        }


        /// <summary>
        /// One queued preferred reset: the owner pair, the fact type, and the fact the reset must
        /// spare. Every place that queues one sets ignoredFact to a fact ID.
        /// </summary>
        private struct FactToResetInfo
        {
            public int linkID;
            public int linkTableID;
            public int factTypeID;
            public int? ignoredFact;
        }


        #region Private members
        private readonly IFactProvider _factProvider;

        /// <summary>
        /// Null outside an import; created in OnBeginImporting and dropped in OnEndImporting.
        /// </summary>
        private List<FactToResetInfo> _importDefferedPrefferedFact;
        /// <summary>
        /// Keyed by fact ID. The value is 0 when a fact is first queued and goes up by one each
        /// time SetFactPreferred queues it again in the same import.
        /// </summary>
        private IDictionary<int,int> _importAffectedPrefferedFactIDsCounter;
        #endregion

        /// <summary>
        /// Raised from OnSaved, after the base save handling.
        /// </summary>
        public event EventHandler<DataEventArgs> FactSaved;

        /// <summary>
        /// Set once in the constructor from NextDB.
        /// </summary>
        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }
    }

}
