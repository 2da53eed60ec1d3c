/*
 * Manages fact records: it creates, reads, counts and links facts to people, relationships, places
 * and sources. Most methods build filter strings with ? placeholders and pass them to the base
 * data manager or to IFactProvider. Ids from the provider arrive as longs or raw data objects and
 * are narrowed to int or wrapped as IDbFact, and several lookups turn DataIsNotAvailableException
 * into an empty, zero, false or null result. Marking a fact preferred clears the preferred flag on
 * the other facts with the same link and fact type. Outside an import, or while syncing, this
 * happens at once in storage and in cached objects; during an import that is not syncing, each
 * request is queued and replayed in OnEndImporting, whose queue OnBeginImporting must create
 * first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Managers.Data;
using VELBELIO.Shared;
using System.Linq;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbFactManager : DbDataManager, IDbFactManager, IDbDataManager, IAlgorithmsOfDbFactManager, Extended.IExtendedDbFactManager, IDbFactManagerForRepors
    {
        /// <summary>
        /// Raised from OnSaved after the base handling. Subscribing to it also makes
        /// HaveOnSavedToBeCalled return true.
        /// </summary>
        public event EventHandler<DataEventArgs> FactSaved;

        public DbFactManager(IVelbelioDatabaseNext nextDB, IFactProvider factProvider)
            : base(nextDB)
        {
            // Kept for the manager's lifetime and also returned through DataProvider, so
            // base-class data access and the fact-specific provider calls here share one provider
            // instance.
            _factProvider = factProvider;
        }

        private readonly IFactProvider _factProvider;

        /// <summary>
        /// Points the base data manager at the fact provider, so inherited helpers such as
        /// GetObjectsByFilter, GetAll and GetNumberOfObjectsByFilter query fact rows.
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            get { return FactProvider; }
        }

        public IFactProvider FactProvider
        {
            get { return _factProvider; }
        }

        /// <summary>
        /// Fact table metadata that the base class uses for table-level details of fact objects.
        /// </summary>
        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Fact; } 
        }

        /// <summary>
        /// The base class should call OnSaved when it needs to itself or when FactSaved has at
        /// least one subscriber. With neither, no save notification is needed.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled
        {
            get { return base.HaveOnSavedToBeCalled || FactSaved != null; }
        }

        /// <summary>
        /// Base handling runs first, then FactSaved subscribers are called with this manager as
        /// sender and the same event args.
        /// </summary>
        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            if (FactSaved != null)
            {
                FactSaved(this, e);
            }
        }

        /// <summary>
        /// Fact type ids that HasDeathRelatedFact joins into its IN (...) filter. Changing this
        /// array changes which facts that method counts.
        /// </summary>
        private static readonly int[] _deathRelatedFactTypes = { 20, 13, 31 };

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Every IDbFact this manager builds from a raw IDataObject is a NextDbFact tied to this
        /// manager. Other members rely on this when they cast facts to NextDbFact to set Preferred.
        /// </summary>
        private NextDbFact CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbFact(ido, this);
        }

        /// <summary>
        /// Creates a copy of the original fact with another FactTypeId. Will not copy the id or preferred-flag
        /// </summary>
        public IDbFact CreateFactByOriginalWithNewFactType(IDbFact src, int factTypeId)
        {
            // Only NextDbFact sources can be copied, because their raw field set is read directly.
            // Any other implementation, or null, makes the method return null without inserting
            // anything.
            var srcNextDbFact = src as NextDbFact;
            if (srcNextDbFact != null)
            {
                var keys = new List<string>();
                // Collects every field name of the underlying data object by index, so the copy
                // carries all stored columns and not just those exposed through IDbFact.
                for (var i = 0; i < srcNextDbFact._dataObject.KeysCount; ++i)
                {
                    keys.Add(srcNextDbFact._dataObject.KeyForIndex(i));
                }
                var data = new Dictionary<string, object>();
                // ID is left out so the insert assigns a new id instead of colliding with the
                // source row.
                foreach (var key in keys.Where(k => k != "ID"))
                {
                    data[key] = srcNextDbFact._dataObject.get_Fields(key);
                }

                // These four values override whatever was copied. The copy is never preferred,
                // takes the requested type, and gets fresh timestamps from the shared
                // DateTimeProvider in UTC.
                data["Preferred"] = false;
                data["FactTypeID"] = factTypeId;
                data["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
                data["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;

                // The insert stores the new row at once. The caller must mark it preferred
                // afterwards through SetFactPreferred if that is wanted.
                return InsertNewDataObject<IDbFact>(data);
            }

            return null;
        }

        #region IDbFactManager Members
        /// <summary>
        /// Create fact helper
        /// </summary>
        /// <param name="id">only used when not 0</param>
        public IDbFact CreateFact(IDbDataObject dataObject, int id, int factTypeId)
        {    
            // Public facts always start non-preferred. CreateFactPreferred uses this overload and
            // then sets the flag, or calls the private overload with true during import.
            return CreateFact(dataObject, id, factTypeId, false);
        }

        /// <summary>
        /// Builds the full initial field set for a new fact linked to dataObject through its ID and
        /// its table's LinkTableID.
        /// </summary>
        private IDbFact CreateFact(IDbDataObject dataObject, int id, int factTypeId, bool preferred)
        {
            IDictionary<String, Object> initData = new Dictionary<string, object>();

            // With id 0, no ID key is sent and the insert assigns one. Any other value is written
            // as the explicit ID of the new row.
            if (id != 0) {
                initData["ID"] = id;
            }
            
            // LinkID and LinkTableID together identify the owning object. Every query in this
            // manager that finds facts of an object filters on this pair.
            initData["LinkID"] = dataObject.ID;
            initData["LinkTableID"] = dataObject.Table.LinkTableID;
            initData["FactTypeID"] = factTypeId;
            initData["Private"] = false;
            initData["Preferred"] = preferred;
            initData["MediaLinkedCounts"] = 0;
            initData["SourceLinkedCounts"] = 0;
            initData["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
            initData["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
            initData["Status"] = string.Empty;

            // Counters start at zero, Private at false and Status as an empty string.
            return InsertNewDataObject<IDbFact>(initData);
        }

        /// <summary>
        /// Create fact helper
        /// </summary>
        public IDbFact CreateFactPreferred(IDbDataObject dataObject, int factTypeId, bool firstFactOfType)
        {
            // When firstFactOfType is true, no reset query runs at all, so the caller must be sure
            // no other fact of this type is linked to dataObject.
            IDbFact fact;

            //reset preferred flags of other facts of this type unless this is the first fact of its type or an import is running
            if (!firstFactOfType)
            {
                // The reset runs at once when no import is running or when syncing. During a plain
                // import it is deferred, and the new fact is queued in the else branch below.
                if (!Importing || Syncing)
                {
                    // The null ignore-id means every fact of this type on the object is reset,
                    // which is correct here because the new fact does not exist yet.
                    IEnumerable<long> resetFactIDs = FactProvider.ResetPreferredFlag(dataObject.ID, dataObject.Table.LinkTableID, factTypeId, null);

                    foreach (long l in resetFactIDs)
                    {
                        // Storage has already been updated by the provider, but objects already
                        // held in the cache still carry the old flag. Only cached, currently
                        // preferred facts are touched, and GetCached returns null for ids that are
                        // not cached.
                        IDbFact factAffected = GetCached((int)l) as IDbFact;
                        if (factAffected != null && factAffected.IsPreferred)
                        {
                            ((NextDbFact)factAffected).Preferred = false;
                        }
                    }
                }
            }
            fact = null;
            // Same condition as above: the new fact is inserted non-preferred and then marked
            // through IsPreferred.
            if (!Importing || Syncing)
            {
                fact = CreateFact(dataObject, 0, factTypeId);
                fact.IsPreferred = true;
            }
            else
            {
                // During import the fact is inserted already preferred, and the reset of its
                // siblings is queued for OnEndImporting with this fact as the one to keep.
                fact = CreateFact(dataObject, 0, factTypeId, true);
                // The counter is set to 0, overwriting any earlier value. Later
                // SetFactPreferred(dataObject, fact) or SetFactPreferred(fact) calls for the same
                // id raise it above zero, which OnEndImporting reads.
                _importDefferedPrefferedFact.Add(new FactToResetInfo() { linkID = dataObject.ID, linkTableID = dataObject.Table.LinkTableID, factTypeID = factTypeId, ignoredFact = fact.ID });
                _importAffectedPrefferedFactIDsCounter[fact.ID] = 0;
            }

            return fact;
        }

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

        /// <summary>
        /// Loads every fact of the given type regardless of which object it is linked to, using a
        /// single-placeholder filter on FactTypeID.
        /// </summary>
        public IList<IDbFact> GetAllFactsOfType(int factType)
        {
            string filter = string.Format("{0}=?", "FactTypeID");
            return GetObjectsByFilter<IDbFact>(filter, factType);
        }

        public bool PersonHasAKA(int id)
        {
            IList<long> ids = null;
            try
            {
                // The byName flag passed to the provider is true while importing or syncing and
                // false otherwise.
                bool byName = Importing || Syncing;
                ids = FactProvider.GetIdOfObjectsByFilter("FactTypeID = 46 AND LinkID = ? AND LinkTableID = 5 LIMIT 1", byName, id);
            }
            catch (DataIsNotAvailableException)
            {
            }

            // A null or empty result from the provider counts as "no AKA". A
            // DataIsNotAvailableException also ends up as false.
            return ids != null && ids.Count > 0;
        }

        /// <summary>
        /// Returns the ids from the provider's AKA list, narrowed from long to int.
        /// </summary>
        public IEnumerable<int> PeopleWithAKA
        {
            get
            {
                IList<int> aka = null;
                try
                {
                    var result = FactProvider.GetAkaFactIDList();
                    if (result != null)
                    {
                        // Each long id is cast to int unchecked, so an id above int.MaxValue would
                        // wrap to a negative value.
                        aka = result.Select(x => (int)x).ToList();
                    }
                }
                catch (DataIsNotAvailableException)
                {
                }

                // Both a null provider result and a DataIsNotAvailableException give an empty list
                // rather than null.
                return aka ?? (new List<int>());
            }
        }

        public IList<IDbFact> GetFacts(IDbDataObject dataObject, params int[] factTypeId)
        {
            // At least one type is required. Use the single-argument overload to get all facts of
            // an object.
            if (factTypeId.Length == 0)
            {
                throw new ArgumentException("factTypeId must be passed");
            }

            return GetFacts(dataObject.ID, dataObject.Table.LinkTableID, factTypeId);
        }

        /// <summary>
        /// Matches on LinkID and LinkTableID only, so facts of every type linked to the object are
        /// returned.
        /// </summary>
        public IList<IDbFact> GetFacts(IDbDataObject dataObject)
        {
            KeyValuePair<string, object>[] keyValues = new KeyValuePair<string, object>[] {
                new KeyValuePair<string, object>("LinkID", dataObject.ID),
                new KeyValuePair<string, object>("LinkTableID", dataObject.Table.LinkTableID)
            };
            return GetAll<IDbFact>(keyValues);
        }


        /// <summary>
        /// The provider's count is narrowed to int.
        /// </summary>
        public int GetFactCount(IDbDataObject dataObject)
        {
            return (int)GetNumberOfObjectsByFilter("LinkId = ? AND LinkTableId = ?", dataObject.ID, dataObject.Table.LinkTableID);
        }


        /// <summary>
        /// Same guard as GetFacts. With types 2 and 5 the count uses the filter "LinkId = ? AND
        /// LinkTableId = ? AND (FactTypeID=? OR FactTypeID=?)".
        /// </summary>
        public int GetFactCount(IDbDataObject dataObject, params int[] factTypeId)
        {
            if (factTypeId.Length == 0)
            {
                throw new ArgumentException("factTypeId must be passed");
            }

            Tuple<string, object[]> queryEssentials = GenerateQueryEssentials(dataObject.ID, dataObject.Table.LinkTableID, factTypeId);
            return (int)GetNumberOfObjectsByFilter(queryEssentials.Item1, queryEssentials.Item2);
        }

        /// <summary>
        /// Always returns true. The given fact must be a NextDbFact only in the sense that its
        /// IsPreferred setter and Save are called. Unlike SetFactPreferred(fact), it does not
        /// return early when the fact is already preferred.
        /// </summary>
        public bool SetFactPreferred(IDbDataObject dataObject, IDbFact fact)
        {
            // Immediate path: the provider clears the flag on all other facts of the same link and
            // type, passing fact.ID as the one to skip, and cached copies are then updated to
            // match.
            if (!Importing || Syncing)
            {
                IEnumerable<long> resetFactIDs = FactProvider.ResetPreferredFlag(dataObject.ID, dataObject.Table.LinkTableID, (long)fact.FactTypeId, fact.ID);
                foreach (long l in resetFactIDs)
                {
                    IDbFact factAffected = GetCached((int)l) as IDbFact;
                    if (factAffected != null && factAffected.IsPreferred)
                    {
                        ((NextDbFact)factAffected).Preferred = false;
                    }
                }
            }
            else
            {
                // Deferred path: the reset is queued with this fact as the one to keep, for replay
                // in OnEndImporting.
                _importDefferedPrefferedFact.Add(new FactToResetInfo() { linkID = dataObject.ID, linkTableID = dataObject.Table.LinkTableID, factTypeID = fact.FactTypeId, ignoredFact = fact.ID });
                // The first registration of a fact id stores 0 and each further registration adds
                // one. OnEndImporting writes the preferred flag back to storage only for ids above
                // 0.
                if (_importAffectedPrefferedFactIDsCounter.ContainsKey(fact.ID))
                {
                    _importAffectedPrefferedFactIDsCounter[fact.ID]++;
                }
                else
                {
                    _importAffectedPrefferedFactIDsCounter[fact.ID] = 0;
                }
            }
            // The flag is set and saved on both paths. During import the siblings stay preferred
            // until OnEndImporting replays the queue.
            fact.IsPreferred = true;
            fact.Save();
            return true;
        }

        /// <summary>
        /// Returns null when storage is not open. Otherwise it tries a direct id lookup first, then
        /// a filter query.
        /// </summary>
        public IDbFact GetFactPreferred(IDbDataObject dataObject, int factTypeId)
        {
            IDbFact fact = null;
            // No query of any kind is attempted while storage is closed.
            if (NextDB.Storage.IsOpen)
            {
                //try to use direct Id first to get better performance
                if (dataObject is IDbPerson)
                {
                    IDbPerson person = dataObject as IDbPerson;
                    // For people, five fact types have their fact id stored on the person record,
                    // so one Get by id replaces a filtered query. Any other type falls through to
                    // the filter.
                    switch (factTypeId)
                    {
                        case (int)FactType.Name:
                            fact = Get(person.NameFactId);
                            break;
                        case (int)FactType.Sex:
                            fact = Get(person.SexFactId);
                            break;
                        case (int)FactType.Birth:
                            fact = Get(person.BirthFactId);
                            break;
                        case (int)FactType.Marriage:
                            fact = Get(person.MarriageFactId);
                            break;
                        case (int)FactType.DeathOrBurial:
                            fact = Get(person.DeathFactId);
                            break;
                        default://do nothing, will use filter below
                            break;
                    }
                }
                // Also reached when a person shortcut yields null. Only the filter path checks
                // Preferred = 1; a shortcut hit is returned as it is.
                if (fact == null)
                {
                    fact = GetObjectByFilter<IDbFact>("LinkId = ? AND LinkTableId = ? AND Preferred = 1 AND FactTypeId = ?", dataObject.ID, dataObject.Table.LinkTableID, factTypeId);
                }
            }

            return fact;
        }

        /// <summary>
        /// Works from the fact's own LinkId and TableId, so the caller does not pass the owner. The
        /// fact must be a NextDbFact because of the cast below.
        /// </summary>
        public bool SetFactPreferred(IDbFact fact)
        {
            //do nothing if the fact is already preferred
            if (fact.IsPreferred)
            {
                return true;
            }
            
            // Same immediate or deferred choice as the other SetFactPreferred overload, keyed on
            // Importing and Syncing.
            if (!Importing || Syncing)
            {
                // The fact's own id is passed as the one to skip, so only its siblings of the same
                // link and type are reset.
                IEnumerable<long> resetFactIDs = FactProvider.ResetPreferredFlag(fact.LinkId, fact.TableId, fact.FactTypeId, fact.ID);
                foreach (long l in resetFactIDs)
                {
                    IDbFact factAffected = GetCached((int)l) as IDbFact;
                    if (factAffected != null && factAffected.IsPreferred)
                    {
                        ((NextDbFact)factAffected).Preferred = false;
                    }
                }
            }
            else
            {
                // Queued with the same counter rule: 0 on first registration of this id,
                // incremented on each later one.
                _importDefferedPrefferedFact.Add(new FactToResetInfo() { linkID = fact.LinkId, linkTableID = fact.TableId, factTypeID = fact.FactTypeId, ignoredFact = fact.ID});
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
            // The flag goes through NextDbFact.Preferred rather than IDbFact.IsPreferred and is
            // then persisted with Save. The method always returns true.
            fact.Save();
            return true;
        }

        /// <summary>
        /// Generates query based on device query generation logic
        /// </summary>
        /// <returns>First=Predicate, Second=Array of parameters</returns>
        private Tuple<String, object[]> GenerateQueryEssentials(int linkID, int linkTableID, params Int32[] factTypeIDs)
        {
            // Builds "FactTypeID=? OR " once per type, then strips the trailing " OR ". For types
            // {2, 5} this gives "FactTypeID=? OR FactTypeID=?". The type value is not formatted
            // into the text; it travels in the parameter array.
            string factTypesStr = factTypeIDs.Aggregate(new StringBuilder(), (accum, factTypeIDVal) =>
            {
                accum.AppendFormat("{0}=? OR ", "FactTypeID", factTypeIDVal);
                return accum;
            }, accum =>
            {
                // The guard skips the removal for an empty type array, where nothing was appended.
                if (accum.Length > 0)
                {
                    accum.Remove(accum.Length - 4, 4);
                }
                
                return accum.ToString();
            });
            
            string queryStrPart = null;

            // An empty type list leaves only the link filter, so every fact of the object matches.
            if (factTypesStr.Length > 0)
            {
                queryStrPart = String.Format("LinkId = ? AND LinkTableId = ? AND ({0})", factTypesStr);
            }
            else
            {
                queryStrPart = "LinkId = ? AND LinkTableId = ?";
            }

            // The parameter order must follow the placeholder order: link id, link table id, then
            // each type. For link 7, table 5 and types {2, 5} the array is [7, 5, 2, 5].
            object[] paramArray = new object[2 + factTypeIDs.Length];
            paramArray[0] = linkID;
            paramArray[1] = linkTableID;
            Array.Copy(factTypeIDs, 0, paramArray, 2, factTypeIDs.Length);

            return new Tuple<string, object[]>(queryStrPart, paramArray);
        }

        /// <summary>
        /// Unlike the public overload, this one does not reject an empty type list. With no types
        /// it returns all facts of the link.
        /// </summary>
        protected IList<IDbFact> GetFacts(int linkID, int linkTableID, params Int32[] factTypeIDs)
        { 
            Tuple<string, object[]> queryEssentials = GenerateQueryEssentials(linkID, linkTableID, factTypeIDs);
            return GetObjectsByFilter<IDbFact>(queryEssentials.Item1, queryEssentials.Item2);       
        }

        /// <summary>
        /// One provider call fetches raw fact rows grouped by person id. Each row is then wrapped
        /// through Get&lt;IDbFact&gt;. Passing null for factTypeIds and false for onlyPreferred
        /// forwards them to the provider unchanged.
        /// </summary>
        public IDictionary<int, IEnumerable<IDbFact>> GetFactsForPeople(IList<int> peopleIds, IList<int> factTypeIds = null, bool onlyPreferred = false)
        {
            var resultFacts = new Dictionary<int, IEnumerable<IDbFact>>();
            IDictionary<int, IEnumerable<IDataObject>> personFacts = FactProvider.GetFactsForPeople(peopleIds, factTypeIds, onlyPreferred);
            foreach(var pair in personFacts) {
                // ToList materializes the wrapped facts at once, so the returned sequences do not
                // re-run Get each time they are enumerated.
                var facts = pair.Value.Select(Get<IDbFact>).ToList();
                resultFacts.Add(pair.Key, facts);
            }
            return resultFacts;
        }

        /// <summary>
        /// Same grouping and wrapping as GetFactsForPeople, keyed by relationship id instead.
        /// </summary>
        public IDictionary<int, IEnumerable<IDbFact>> GetFactsForRelationships(IList<int> relationshipsIds, IList<int> factTypeIds = null, bool onlyPreferred = false)
        {
            var resultFacts = new Dictionary<int,IEnumerable<IDbFact>>();
            IDictionary<int, IEnumerable<IDataObject>> personFacts = FactProvider.GetFactsForRelationships(relationshipsIds, factTypeIds, onlyPreferred);
            foreach (var pair in personFacts)
            {
                var facts = pair.Value.Select(Get<IDbFact>).ToList();
                resultFacts.Add(pair.Key, facts);
            }
            return resultFacts;
        }

        /// <summary>
        /// Returns only ids, without loading fact objects, for every type linked to the object.
        /// </summary>
        public IList<int> GetFactIDs(IDbDataObject dataObject)
        {
            return GetIdOfObjectsByFilter("LinkId = ? AND LinkTableId = ?", dataObject.ID, dataObject.Table.LinkTableID);
        }

        /// <summary>
        /// A null provider result or a DataIsNotAvailableException leaves the empty list, so
        /// callers never get null. Ids are narrowed from long to int.
        /// </summary>
        public ICollection<int> GetFactsAssociatedWithSource(Int32 sourceId)
        {
            IList<int> factIds = new List<int>();
            try
            {
                var result = FactProvider.GetFactsAssociatedWithSource(sourceId);
                if (result != null)
                {
                    factIds = result.Select(c => (int)c).ToList();
                }
            }
            catch (DataIsNotAvailableException)
            {
            }

            return factIds;
        }

        /// <summary>
        /// Returns null both when the provider finds no relationship and when it throws
        /// DataIsNotAvailableException, so callers cannot tell the two apart.
        /// </summary>
        public int? GetAssociatedRelationship(int factId)
        {
            int? value = null;
            try
            {
                var val = FactProvider.GetAssociatedRelationship(factId);
                if (val != null)
                {
                    value = (int)val;
                }
            }
            catch (DataIsNotAvailableException)
            {
            }

            return value;
        }

        /// <summary>
        /// Relinks the fact to the place table and saves at once, replacing whatever object the
        /// fact was linked to before. Always returns true.
        /// </summary>
        public bool AddPlace(IDbPlace place, IDbFact fact)
        {
            fact.LinkId = place.ID;
            fact.TableId = NextDbPlaceMetaData.Table.LinkTableID;
            fact.Save();
            return true;
        }

        /// <summary>
        /// Resolves the owner by asking NextDB for the manager matching the fact's TableId and
        /// loading LinkId from it.
        /// </summary>
        public IDbDataObject GetAssociatedObject(IDbFact fact)
        {
            // A null fact or a LinkId of 0 or less gives null without any lookup.
            if (fact != null && fact.LinkId > 0)
            {
                return NextDB.ManagerByID((NextDbUtil.TableID)fact.TableId).GetDataObject(fact.LinkId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Moves the fact to dataObject by overwriting both link fields, then saves it. Preferred
        /// is left unchanged, so the caller must handle preferred conflicts under the new owner.
        /// </summary>
        public bool AddFact(IDbDataObject dataObject, IDbFact fact)
        {
            fact.LinkId = dataObject.ID;
            fact.TableId = dataObject.Table.LinkTableID;
            fact.Save();
            return true;
        }

        /// <summary>
        /// Checks for any fact whose type is in _deathRelatedFactTypes. LIMIT 1 stops at the first
        /// match because only existence matters.
        /// </summary>
        public bool HasDeathRelatedFact(IDbPerson person)
        {
            // The ids are joined straight into the SQL text, giving "FactTypeID IN (20,13,31)".
            // The link pair uses placeholders.
            string filter = string.Format("LinkID = ? AND LinkTableID = ? AND FactTypeID IN ({0}) LIMIT 1", string.Join(",", _deathRelatedFactTypes));
            IList<int> ids = GetIdOfObjectsByFilter(filter, person.ID, NextDbPersonMetaData.Table.LinkTableID);
            return ids != null && ids.Count > 0;
        }

        /// <summary>
        /// Clears the preferred flag on every fact of this type linked to the object, saving each
        /// changed fact on its own. Facts that are not preferred are not saved. Always returns
        /// true, even when there are no facts.
        /// </summary>
        public bool ClearFactPreferred(IDbDataObject dataObject, int factTypeId)
        {
            foreach (var fact in GetFacts(dataObject, factTypeId))
            {
                if (fact.IsPreferred)
                {
                    ((NextDbFact)fact).Preferred = false;
                    fact.Save();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the preferred facts of every type linked to the object in one filter query.
        /// </summary>
        public IList<IDbFact> GetPreferredFacts(IDbDataObject dataObject)
        {
            return GetObjectsByFilter<IDbFact>("LinkId = ? AND LinkTableId = ? AND Preferred = 1", dataObject.ID, dataObject.Table.LinkTableID);
        }


        /// <summary>
        /// Matches on the fact's PlaceID column, not on the link fields that AddPlace sets.
        /// </summary>
        public IList<IDbFact> GetAssociatedFacts(IDbPlace place)
        {
            KeyValuePair<string, object>[] keyValues = new KeyValuePair<string, object>[] {
                new KeyValuePair<string, object>("PlaceID", place.ID)
            };
            return GetAll<IDbFact>(keyValues);
        }

        /// <summary>
        /// Counts by PlaceID in the same way, narrowed to int.
        /// </summary>
        public int GetAssociatedWithPlaceFactsCount(int placeID)
        {
            return (int)GetNumberOfObjectsByFilter("ID > 0 AND PlaceID = ?", placeID);
        }


        /// <summary>
        /// Resolves ids through NextDB.DbFactManager rather than through this instance.
        /// </summary>
        public IList<IDbFact> GetAssociatedFacts(IDbSource source)
        {
            List<IDbFact> list = new List<IDbFact>();
            // Ids whose Get returns null are skipped, so the list can be shorter than the id list.
            IDbFactManager factManager = NextDB.DbFactManager;
            foreach (int factID in factManager.GetFactsAssociatedWithSource(source.ID))
            {
                IDbFact fact = factManager.Get(factID);
                if (fact != null)
                {
                    list.Add(fact);
                }
            }
            return list;
        }

        /// <summary>
        /// Collects ids of facts linked to the person and to each of the person's relationships.
        /// The HashSet removes any id that appears in both.
        /// </summary>
        public ISet<long> GetFactIDsAssociatedWithPerson(IDbPerson person)
        {
            var resultSet = new HashSet<long>();
            try
            {
                // Reads the import and sync state from NextDB rather than from this manager's own
                // Importing and Syncing properties.
                bool byName = NextDB.Importing || NextDB.Syncing;
                var personFacts = FactProvider.GetIdOfObjectsByFilter("LinkID = ? AND LinkTableID = ?", byName, person.ID, person.Table.LinkTableID);
                if (personFacts != null)
                {
                    foreach (long personFact in personFacts)
                    {
                        resultSet.Add(personFact);  
                    }
                }
            }
            catch (DataIsNotAvailableException)
            {
            }

            // Each relationship query has its own try block, so a DataIsNotAvailableException for
            // one relationship skips only that relationship's ids.
            foreach(IDbRelationship relationship in person.Relationships)
            {
                try
                {
                    bool byName = NextDB.Importing || NextDB.Syncing;
                    IList<long> relationshipFacts = FactProvider.GetIdOfObjectsByFilter("LinkID = ? AND LinkTableID = ?", byName, relationship.ID, relationship.Table.LinkTableID);
                    if (relationshipFacts != null)
                    {
                        foreach (long personFact in relationshipFacts)
                        {
                            resultSet.Add(personFact);
                        }
                    }
                }
                catch (DataIsNotAvailableException)
                {
                }
            }

            // Returned as 64-bit ids, unlike most id lists in this manager, which are narrowed to
            // int.
            return resultSet;
        }
        #endregion

        /// <summary>
        /// Widens the person ids to long for the provider and narrows the total back to int.
        /// DataIsNotAvailableException gives 0.
        /// </summary>
        public int GetFactCountAssociatedWithPersons(IList<int> personList)
        {
            int count = 0;
            try
            {
                count = (int)FactProvider.GetFactCountAssociatedWithPersons(personList.Select(i => (long)i).ToList());
            }
            catch (DataIsNotAvailableException)
            {
            }

            return count;
        }

        /// <summary>
        /// Returns false when the provider throws DataIsNotAvailableException, the same as a real
        /// "no".
        /// </summary>
        public bool HasFactsWithPlacesLinkedToObject(IDbDataObject dataObject)
        {
            bool result = false;
            try
            {
                result = FactProvider.HasFactsWithPlacesLinkedToObject(dataObject.ID, dataObject.Table.LinkTableID);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return result;
        }

        /// <summary>
        /// Lazy: provider rows are wrapped through Get&lt;IDbFact&gt; only as the caller enumerates
        /// them.
        /// </summary>
        public IEnumerable<IDbFact> EnumerateAllObjects()
        {
            return new DbObjectsEnumerable<IDbFact>(this.DataProvider.EnumerateAllObjects(), Get<IDbFact>);
        }

        /// <summary>
        /// Runs action for each fact matching sqlFilter. The parameters must match the filter's ?
        /// placeholders in order.
        /// </summary>
        public void FilterAndProcess(Action<IDbFact> action, string sqlFilter, params object[] parameters)
        {
            FilterAndProcess<IDbFact>(action, sqlFilter, parameters);
        }

        /// <summary>
        /// Builds a map from fact description text to its total count, optionally leaving out some
        /// fact types.
        /// </summary>
        public IDictionary<string, int> GetFactDescriptions(int[] excludeFactTypes)
        {
            // Ordinal comparison means texts differing only in case or culture-equal forms stay
            // separate keys.
            IDictionary<string, int> result = new Dictionary<string, int>(StringComparer.Ordinal);

            // The provider may report the same text more than once. Counts are summed, so
            // ("Farmer", 2) then ("Farmer", 3) ends as 5.
            Action<string, int> processDescr = (text, count) =>
                                                   {
                                                       if (!result.ContainsKey(text))
                                                       {
                                                           result.Add(text, count);
                                                       }
                                                       else
                                                       {
                                                           result[text] += count;
                                                       }
                                                   };

            string filter = string.Empty;
            if (excludeFactTypes != null && excludeFactTypes.Length > 0)
            {
                // One ? is generated per excluded type, and the type ids go in as boxed parameters
                // in the same order.
                var questionMarks = Enumerable.Repeat('?', excludeFactTypes.Length).ToArray();
                filter = string.Format("FactTypeID NOT IN ({0})", string.Join(",", questionMarks));
                FactProvider.ProcessFactDescription(processDescr, filter, excludeFactTypes.Cast<object>().ToArray());
            }
            else
            {
                // A null filter means no types are excluded.
                FactProvider.ProcessFactDescription(processDescr, null);
            }

            // Copied into a SortedDictionary so callers get the descriptions in ordinal key order.
            return new SortedDictionary<string, int>(result, StringComparer.Ordinal);
        }

        /// <summary>
        /// The provider returns (person id, fact id) pairs for the places. Each pair is resolved
        /// through the person manager and this manager and returned as loaded objects.
        /// </summary>
        public IList<Tuple<IDbPerson, IDbFact>> GetPersonsFactsForPlace(IEnumerable<long> placeIds)
        {
            IDbPersonManager personManager = NextDB.DbPersonManager;
            // ToList forces every lookup now, so the caller gets a fixed list. A pair whose Get
            // returns null appears with a null item in the tuple.
            return FactProvider.GetPeopleAndFactsForPlace(placeIds).Select(t =>
                                                                               {
                                                                                   IDbPerson person = personManager.Get((int)t.Item1);
                                                                                   IDbFact fact = Get((int) t.Item2);

                                                                                   return Tuple.Create(person, fact);
                                                                               }).ToList();
        }

        /// <summary>
        /// Narrows each fact id from long to int and keeps the text as it is.
        /// </summary>
        public IList<Tuple<int, string>> GetFactInfoForSpellCheck()
        {
            return FactProvider.GetFactInfoForSpellCheck().Select(x => new Tuple<int, string>((int)x.Item1, x.Item2)).ToList();
        }

        /// <summary>
        /// Loads every fact in the table through the base GetAll.
        /// </summary>
        public IList<IDbFact> GetAll()
        {
            return GetAll<IDbFact>();
        }

        /// <summary>
        /// Creates the deferred-preferred queue and its counter. Any preferred call made during a
        /// non-sync import relies on these existing.
        /// </summary>
        protected override void OnBeginImporting()
        {
            base.OnBeginImporting();
            // A fresh queue and counter for each import, so records from an earlier import never
            // carry over.
            _importDefferedPrefferedFact = new List<FactToResetInfo>();
            _importAffectedPrefferedFactIDsCounter = new Dictionary<int, int>();
        }

        /// <summary>
        /// One queued preferred-flag reset: the owner link, the fact type, and the fact to keep
        /// preferred. Every place that queues a record sets ignoredFact, so it always has a value.
        /// </summary>
        struct FactToResetInfo
        {
            public int linkID;
            public int linkTableID;
            public int factTypeID;
            public int? ignoredFact;
        }

        /// <summary>
        /// Exists only between OnBeginImporting and OnEndImporting and is null otherwise. Records
        /// are replayed in the order they were added.
        /// </summary>
        private List<FactToResetInfo> _importDefferedPrefferedFact;
        /// <summary>
        /// Maps each queued fact id to how many extra times it was made preferred during the
        /// import. Every queued record has an entry here, because each queuing site also sets the
        /// counter.
        /// </summary>
        private IDictionary<int, int> _importAffectedPrefferedFactIDsCounter;

        /// <summary>
        /// Replays queued preferred resets after a successful import, then drops the queue in every
        /// case.
        /// </summary>
        protected override void OnEndImporting(bool bCanceled = false)
        {
            base.OnEndImporting(bCanceled);
            // On cancel the queued resets are discarded without touching storage or cached
            // objects.
            if (!bCanceled)
            {
                // Records are applied in queue order, so for the same link and type a later
                // record's reset overrides the choice of an earlier one.
                foreach (var record in _importDefferedPrefferedFact)
                {
                    // Clears the flag on every other fact of this link and type, keeping
                    // record.ignoredFact. The returned ids are used to update the matching cached
                    // objects.
                    IEnumerable<long> resetFactIDs = FactProvider.ResetPreferredFlag(record.linkID, record.linkTableID, record.factTypeID, record.ignoredFact);
                    foreach (long l in resetFactIDs)
                    {
                        IDbFact factAffected = GetCached((int)l) as IDbFact;
                        if (factAffected != null && factAffected.IsPreferred)
                        {
                            ((NextDbFact)factAffected).Preferred = false;
                        }
                    }
                    // A count above 0 means this fact was made preferred more than once. An
                    // earlier record in the replay may then have reset it, so its stored flag is
                    // written again. With 0, the flag written at insert or save time is trusted.
                    if (_importAffectedPrefferedFactIDsCounter[record.ignoredFact.Value] > 0)
                    {
                        FactProvider.SetPreferredFlag(record.ignoredFact.Value);
                    }
                    // Brings the cached object in line when it is cached but not marked preferred,
                    // without saving it.
                    IDbFact factToSetPreferred = GetCached(record.ignoredFact.Value) as IDbFact;
                    if (factToSetPreferred != null && !factToSetPreferred.IsPreferred)
                    {
                        ((NextDbFact)factToSetPreferred).Preferred = true;
                    }
                }
            }
            // Cleared and nulled even after a cancel, so a later preferred call outside an import
            // cannot queue into a stale list.
            _importDefferedPrefferedFact.Clear();
            _importDefferedPrefferedFact = null;
            _importAffectedPrefferedFactIDsCounter = null;
        }

        /// <summary>
        /// Returns (fact, citation, person) id triples for the given people, narrowed to int. On
        /// DataIsNotAvailableException an empty list is returned, never null.
        /// </summary>
        public IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForPeople(IList<Int32> peopleFilter, bool amongPreferedFactsOnly)
        {
            IList<FindFactAndCitationsForPersonSearchResult> records = null;
            try
            {
                // The person ids are widened to long, and a constant true is always passed as the
                // provider's third argument.
                records = FactProvider.FindFactAndCitationsForPeople(peopleFilter.Select(iVal => (long)iVal).ToList(), amongPreferedFactsOnly, true)
                                      .Select(dfItem =>
                                                  new FindFactAndCitationsForPersonSearchResult()
                                                      {
                                                          FactID = (Int32)dfItem.Item1,
                                                          CitataionID = (Int32)dfItem.Item2,
                                                          PersonID = (Int32)dfItem.Item3
                                                      })
                                      .ToList();
            }
            catch (DataIsNotAvailableException)
            {
                // The provider exception becomes an empty result, so callers treat missing data as
                // "no matches".
                records = new List<FindFactAndCitationsForPersonSearchResult>();
            }

            return records;
        }

        /// <summary>
        /// Same mapping as FindFactAndCitationsForPeople, but the ids are passed to the provider's
        /// relationship query. The third item of each triple still lands in PersonID.
        /// </summary>
        public IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForRelationships(IList<Int32> peopleFilter, bool amongPreferedFactsOnly)
        {
            IList<FindFactAndCitationsForPersonSearchResult> records = null;
            try
            {
                records = FactProvider.FindFactAndCitationsForRelationships(peopleFilter.Select(iVal => (long)iVal).ToList(), amongPreferedFactsOnly, true)
                                      .Select(dfItem =>
                                                  new FindFactAndCitationsForPersonSearchResult()
                                                  {
                                                      FactID = (Int32)dfItem.Item1,
                                                      CitataionID = (Int32)dfItem.Item2,
                                                      PersonID = (Int32)dfItem.Item3
                                                  })
                                      .ToList();
            }
            catch (DataIsNotAvailableException)
            {
                records = new List<FindFactAndCitationsForPersonSearchResult>();
            }

            return records;
        }

        /// <summary>
        /// Forwards the pattern and starting row to the provider and narrows its pair of longs to
        /// ints. A null from the provider or a DataIsNotAvailableException gives null.
        /// </summary>
        public Tuple<int, int> FindFactsByRegexp(string regexp, int rowId)
        {
            Tuple<int, int> result = null;
            try
            {
                // The row id is widened to long for the provider call.
                Tuple<long,long> iv = FactProvider.FindFactsByRegexp(regexp, (long)rowId);
                if (iv != null)
                {
                    result = new Tuple<int, int>((int)iv.Item1, (int)iv.Item2);
                }

            }
            catch (DataIsNotAvailableException)
            {
            }

            return result;
        }

        /// <summary>
        /// Works only when the fact provider also implements the SQLite report interface. Otherwise
        /// an empty list is returned.
        /// </summary>
        public IEnumerable<Tuple<int, IDbFact>> GetPersonFactsForUnDocumentedFactsReport(IEnumerable<Int32> personIds, bool preferredOnly)
        {

            // A type test instead of a cast, so providers without report support fall through to
            // the empty result rather than throwing.
            var forReportsImpl = FactProvider as VELBELIO.Data.DF.SQLiteImpl.DataObjectProvider.IFactProviderForReports;
            if (forReportsImpl != null)
            {
                IEnumerable < Tuple<int, VELBELIO.Data.DF.DataObjects.IDataObject> > items = forReportsImpl.GetPersonFactsForUnDocumentedFactsReport(personIds, preferredOnly);

                // Lazy: each raw row becomes a new NextDbFact through CreateDbDataObjectImpl while
                // the caller enumerates, not through Get. Enumerating twice creates new objects
                // each time.
                return items.Select(t =>
                    {
                        IDbFact fact = CreateDbDataObjectImpl(t.Item2);
                        return Tuple.Create(t.Item1, fact);
                    });
            }

            // The same empty result as a provider with no matching rows.
            return new List<Tuple<int, IDbFact>>();

        }
    }
}
