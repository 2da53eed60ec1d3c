/*
 * Keeps the link records between citations (sources) and the data objects they cite, such as
 * facts, each keyed by SourceID, LinkID and LinkTableID. Creating or removing a link through
 * AddSource or RemoveSource also updates a fact's media and source counters and those of its
 * up-linked counter objects, so callers should use these methods rather than inserting or deleting
 * link records directly. Lookups build parameterized filters on the three keys and pass them to
 * the base manager. The person and relationship queries first collect fact IDs and then gather
 * each fact's links. Where the provider reports data as not available, the error is swallowed and
 * an empty or null result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{



    public class DbCitationLinkManager : DbDataManager, IDbCitationLinkManager, IExtendedDbCitationLinkManager
    {
        #region constructors

        public DbCitationLinkManager(IVelbelioDatabaseNext nextDB, ISourceLinkProvider sourceLinkProvider)
            : base(nextDB)
        {
            _sourceLinkProvider = sourceLinkProvider;

        }
        #endregion constructors


        #region private fields
        /// <summary>
        /// Provider given at construction; it also serves as the base manager's DataProvider and
        /// supplies the facts-and-source link query and the unique source ID walk.
        /// </summary>
        private ISourceLinkProvider _sourceLinkProvider;

        #endregion private fields

        #region implementation of abstract members and overridings

        protected override IDataObjectProvider DataProvider
        {
            get { return SourceLinkProvider; }
        }

        public ISourceLinkProvider SourceLinkProvider
        {
            get
            {
                return _sourceLinkProvider;
            }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.SourceLink; }
        }

        protected override bool HaveOnSavedToBeCalled
        {
            // Adds the presence of a CitationLinkSaved subscriber to the base condition, so
            // attaching a handler is enough for this to report true even when the base alone would
            // not.
            get { return base.HaveOnSavedToBeCalled || CitationLinkSaved != null; }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            // The base handling runs first and the event is raised after it, so subscribers see
            // the save once the base has processed it.
            base.OnSaved(e);
            if (CitationLinkSaved != null)
            {
                CitationLinkSaved(this, e);
            }

        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Every data object the base creates for this manager is a NextDbSourceLink bound to this
        /// manager.
        /// </summary>
        private NextDbSourceLink CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbSourceLink(ido, this);
        }
        #endregion implementation of abstract members and overridings

        #region implementation of interface VELBELIO.Data.DB.IDbCitationLinkManager

        public IDbSourceLink Get(int id)
        {
            return (IDbSourceLink)GetDataObject(id);
        }

        public IDbSourceLink InsertObject(object[] data)
        {
            return (IDbSourceLink)InsertDataObject(data);
        }

        public bool SaveObject(IDbSourceLink dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbSourceLink dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// Counts link records that match all three keys, and any count above zero means the two
        /// are linked. LinkTableID comes from the object's table, so equal IDs in different tables
        /// do not match each other.
        /// </summary>
        protected bool ObjectLinkedToSource(IDbDataObject obj, IDbSource source)
        {
            var filter1 = "SourceID = ?";
            var filter2 = "LinkID = ?";
            var filter3 = "LinkTableID = ?";

            var filter = filter1 + " AND " + filter2 + " AND " + filter3;

            return (GetNumberOfObjectsByFilter(filter, new object[] {source.ID, obj.ID, obj.Table.LinkTableID}) > 0);
        }


        /// <summary>
        /// Inserts one link record with default values and, for facts, updates counters. When the
        /// check is on and a matching link already exists, it returns false and inserts nothing.
        /// With the check off (AddUniqSource), the caller must already know the pair is unlinked,
        /// or a second record for the same pair is written. sourceLink receives the new record only
        /// when one is inserted and is otherwise left as passed.
        /// </summary>
        private bool AddSource(IDbDataObject dataObject, IDbSource source, ref IDbSourceLink sourceLink, bool? isSource,
                               bool checkThatObjectLinkedToSource = true)
        {
            bool result = false;
            if (!checkThatObjectLinkedToSource || !ObjectLinkedToSource(dataObject, source))
            {
                IDictionary<string, object> propsToValuesDictionary = new Dictionary<string, object>();

                propsToValuesDictionary["LinkID"] = dataObject.ID;
                propsToValuesDictionary["LinkTableID"] = dataObject.Table.LinkTableID;
                propsToValuesDictionary["SourceID"] = source.ID;
                // A null isSource is stored as false.
                propsToValuesDictionary["IsSource"] = isSource ?? false;
                propsToValuesDictionary["Stars"] = 0;
                propsToValuesDictionary["CalcFlags"] = 0;
                propsToValuesDictionary["Calculated"] = false;
                propsToValuesDictionary["Justification"] = string.Empty;
                propsToValuesDictionary["ExternalID"] = string.Empty;
                // CreateDate and UpdateDate each read the clock separately.
                propsToValuesDictionary["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
                propsToValuesDictionary["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
                propsToValuesDictionary["UID"] = string.Empty;

                sourceLink = InsertNewDataObject<IDbSourceLink>(propsToValuesDictionary);

                // Counter upkeep applies only to facts. The casts below assume a fact also
                // implements IDbMediaCounter and IDbSourceCounter, and they throw
                // InvalidCastException otherwise.
                if (dataObject is IDbFact)
                {
                    IDbMediaCounter fact = (IDbMediaCounter)dataObject;
                    // The fact's indirect media count grows by the source's MediaLinkedCount. For
                    // example, a source with 3 linked media raises a fact's count from 5 to 8, and
                    // AdjustLinkedMediaCounters receives +3 to carry the change further.
                    int csmlc = ((IDbMediaCounter)source).MediaLinkedCount;
                    fact.MediaIndirectlyLinkedCount += csmlc;
                    ((IDbDataObject)fact).Save();
                    AdjustLinkedMediaCounters(fact, csmlc);

                    ((IDbSourceCounter)dataObject).SourceCount++;
                    foreach (IDbSourceCounter sourceCounter in ((IDbSourceCounter)dataObject).UpLinkedSourceCounterObjects)
                    {
                        // Null entries in the up-linked list are skipped here, as in RemoveSource.
                        if (sourceCounter != null)
                        {
                            sourceCounter.SourceCount++;
                        }
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Convenience overload: it checks for an existing link, discards the created record and
        /// stores IsSource as false.
        /// </summary>
        public bool AddSource(IDbDataObject dataObject, IDbSource source)
        {
            IDbSourceLink sourceLink = null;
            return AddSource(dataObject, source, ref sourceLink, null);
        }

        public bool AddSource(IDbDataObject dataObject, IDbSource source, ref IDbSourceLink sourceLink, bool? isSource)
        {
            return AddSource(dataObject, source, ref sourceLink, isSource, true);
        }

        /// <summary>
        /// Skips the existing-link query, so it suits callers that already know the pair is not
        /// linked; the insert and counter updates are the same as in AddSource.
        /// </summary>
        public bool AddUniqSource(IDbDataObject dataObject, IDbSource source, ref IDbSourceLink sourceLink, bool? isSource)
        {
            return AddSource(dataObject, source, ref sourceLink, isSource, false);
        }

        /// <summary>
        /// Reverses the counter changes for facts and then deletes the record. The amount
        /// subtracted is the source's direct plus indirect media count. For example, direct 2 and
        /// indirect 1 lower the fact's indirect count by 3 and pass -3 to
        /// AdjustLinkedMediaCounters.
        /// </summary>
        private void RemoveSource(IDbSourceLink sourceLink, IDbDataObject dataObject, IDbSource source)
        {
            if (dataObject is IDbFact)
            {
                IDbMediaCounter fact = (IDbMediaCounter)dataObject;
                int csmlc = ((IDbMediaCounter)source).MediaDirectlyLinkedCount + ((IDbMediaCounter)source).MediaIndirectlyLinkedCount;
                fact.MediaIndirectlyLinkedCount -= csmlc;
                ((IDbDataObject)fact).Save();
                AdjustLinkedMediaCounters(fact, -csmlc);
                ((IDbSourceCounter)dataObject).SourceCount--;
                foreach (IDbSourceCounter sourceCounter in ((IDbSourceCounter)dataObject).UpLinkedSourceCounterObjects)
                {
                    if (sourceCounter != null)
                    {
                        sourceCounter.SourceCount--;
                    }
                }
            }
            // The link record is removed last, after a fact's counters have been changed and
            // saved.
            RemoveObject(sourceLink);
        }

        /// <summary>
        /// Looks up the link first and returns true whether or not one existed, so the caller
        /// cannot tell that a link was missing.
        /// </summary>
        public bool RemoveSource(IDbDataObject dataObject, IDbSource source)
        {
            IDbSourceLink sourceLink = GetSourceLink(source, dataObject);
            if (sourceLink != null)
            {
                RemoveSource(sourceLink, dataObject, source);
            }
            return true;
        }

        /// <summary>
        /// Returns null while storage is closed instead of querying; otherwise it applies the same
        /// three-key filter as ObjectLinkedToSource.
        /// </summary>
        public IDbSourceLink Get(IDbSource source, IDbDataObject dataObject)
        {
            if (NextDB.Storage.IsOpen)
            {
                return GetObjectByFilter<IDbSourceLink>(
                    "SourceID = ? AND LinkID = ? AND LinkTableID = ?",
                    source.ID, dataObject.ID, dataObject.Table.LinkTableID);
            }
            return null;
        }

        /// <summary>
        /// The result is null when GetSourceLinks yields null. Otherwise there is one source per
        /// link, in link order, each fetched by SourceID through the citation manager.
        /// </summary>
        public IList<IDbSource> GetSources(IDbDataObject dataObject)
        {
            IList<IDbSourceLink> links = GetSourceLinks(dataObject.ID, dataObject.Table.LinkTableID);
            IList<IDbSource> result = null;
            if (links != null)
            {
                var citationManager = NextDB.DbCitationManager;
                result = links.Select(link => citationManager.Get(link.SourceID)).ToList();
            }
            return result;
        }

        public IList<IDbSourceLink> GetSourceLinks(int sourceID)
        {
            var condition = new KeyValuePair<string, object>("SourceID", sourceID);
            return GetAll<IDbSourceLink>(condition);
        }

        /// <summary>
        /// Counts matching records instead of loading them, for callers that only need to know
        /// whether any exist.
        /// </summary>
        public bool HasSourceLinks(int sourceID)
        {
            return GetNumberOfObjectsByFilter("SourceID = ?", sourceID) > 0;
        }

        public IDbSourceLink GetSourceLink(IDbSource source, IDbDataObject dataObject)
        {
            IDbSourceLink result = null;
            if (NextDB.Storage.IsOpen)
            {
                result = GetObjectByFilter<IDbSourceLink>(
                                "SourceID = ? AND LinkID = ? AND LinkTableID = ?",
                                source.ID, dataObject.ID, dataObject.Table.LinkTableID);
            }
            return result;
        }

        /// <summary>
        /// Fetches every link between the given facts and the source in one provider query, then
        /// removes each through RemoveSource so counters are adjusted per fact. If the provider
        /// throws DataIsNotAvailableException or returns null, nothing is removed.
        /// </summary>
        public void RemoveSourceForFacts(ISet<long> factIDs, IDbSource source)
        {
            IList<IDbSourceLink> sourceLinks = null;

            try
            {
                var enumerator = _sourceLinkProvider.GetLinksForFactsAndSource(factIDs, source.ID);
                if (enumerator != null)
                    sourceLinks = enumerator.Select(ido => (IDbSourceLink)base.Get(ido)).ToList();
            }
            catch (DataIsNotAvailableException)
            {
            }

            if (sourceLinks == null)
                return;

            foreach (IDbSourceLink link in sourceLinks)
            {
                // The link's AssociatedFact is the data object whose counters are reduced.
                IDbFact fact = link.AssociatedFact;
                RemoveSource(link, fact, source);
            }
        }


        /// <summary>
        /// Gathers the fact IDs of the person and then those of each relationship, with the
        /// person's IDs first, and collects the links of every ID. IDs that appear in more than one
        /// list are not merged, so a fact listed twice contributes its links twice. Returns an
        /// empty list rather than null when nothing is found.
        /// </summary>
        public IList<IDbSourceLink> GetAssociatedSourceLinks(IDbPerson person)
        {
            IList<int> factIDs = NextDB.DbFactManager.GetFactIDs(person);

            IEnumerable<int> relationshipsFactsIdsList = null;

            var rels = person.Relationships;
            if (rels != null)
            {
                foreach (var relationship in rels)
                {
                    var ids = NextDB.DbFactManager.GetFactIDs(relationship);
                    if (ids != null)
                    {
                        if (relationshipsFactsIdsList == null)
                            relationshipsFactsIdsList = ids;
                        else
                            relationshipsFactsIdsList = relationshipsFactsIdsList.Concat(ids);
                    }

                }
            }

            // When the person has no fact IDs, only the relationship IDs remain; when neither
            // exists the sequence stays null and the loop below is skipped.
            if (factIDs != null && relationshipsFactsIdsList != null)
            {
                relationshipsFactsIdsList = factIDs.Concat(relationshipsFactsIdsList);
            }
            else if (factIDs != null)
                relationshipsFactsIdsList = factIDs;


            List<IDbSourceLink> result = null;
            if (relationshipsFactsIdsList != null)
            {
                foreach (int factID in relationshipsFactsIdsList)
                {
                    IList<IDbSourceLink> srcLnks = GetSourceLinks(factID, NextDbFactMetaData.Table.LinkTableID);
                    if (srcLnks != null)
                    {
                        if (result == null)
                            result = new List<IDbSourceLink>(srcLnks);
                        else
                            result.AddRange(srcLnks);
                    }
                }
            }

            return result ?? new List<IDbSourceLink>();
        }

        /// <summary>
        /// Collects links the same way as the person overload, limited to the relationship's own
        /// facts, and never returns null.
        /// </summary>
        public IList<IDbSourceLink> GetAssociatedSourceLinks(IDbRelationship relationship)
        {
            List<IDbSourceLink> result = null;

            IList<int> factIDs = NextDB.DbFactManager.GetFactIDs(relationship);
            if (factIDs != null)
            {
                foreach (int factID in factIDs)
                {
                    IList<IDbSourceLink> srcLnks = GetSourceLinks(factID, NextDbFactMetaData.Table.LinkTableID);
                    if (srcLnks != null)
                    {
                        if (result == null)
                            result = new List<IDbSourceLink>(srcLnks);
                        else
                            result.AddRange(srcLnks);
                    }
                }
            }

            return result ?? new List<IDbSourceLink>();
        }

        /// <summary>
        /// Matches both the object ID and its table's link ID, because a LinkId alone is only
        /// unique within one table.
        /// </summary>
        protected IList<IDbSourceLink> GetSourceLinks(int objId, int linkTableId)
        {
            return GetObjectsByFilter<IDbSourceLink>("LinkId = ? AND LinkTableId = ?", objId, linkTableId);
        }

        /// <summary>
        /// A linear scan by ID keeps the list free of duplicates. The person is fetched from the
        /// person manager only when its ID is not already present.
        /// </summary>
        private void AddPersonToList(IList<IDbPerson> people, int personID)
        {
            bool add = true;
            foreach (IDbPerson person in people)
            {
                if (personID == person.ID)
                {
                    add = false;
                    break;
                }
            }
            if (add)
            {
                people.Add(NextDB.DbPersonManager.Get(personID));
            }
        }

        /// <summary>
        /// Only links whose TableId equals the fact table's link ID point to a fact; any other
        /// table, or a LinkId of 0, yields null.
        /// </summary>
        public IDbFact GetAssociatedFact(IDbSourceLink sourceLink)
        {
            int factID = 0;
            if (sourceLink.TableId == NextDbFactMetaData.Table.LinkTableID)
            {
                factID = sourceLink.LinkId;
            }
            if (factID != 0)
            {
                return NextDB.DbFactManager.Get(factID);
            }
            return null;
        }

        /// <summary>
        /// Applies the same rule as GetAssociatedFact but returns the ID, where 0 means the link
        /// does not point to a fact.
        /// </summary>
        public int GetAssociatedFactID(IDbSourceLink sourceLink)
        {
            int factID = 0;
            if (sourceLink.TableId == NextDbFactMetaData.Table.LinkTableID)
            {
                factID = sourceLink.LinkId;
            }
            return factID;
        }

        /// <summary>
        /// Wraps the provider's enumeration so that each raw object is turned into an IDbSourceLink
        /// by Get.
        /// </summary>
        public IEnumerable<IDbSourceLink> EnumerateAllObjects()
        {
            return new DbObjectsEnumerable<IDbSourceLink>(DataProvider.EnumerateAllObjects(), Get<IDbSourceLink>);
        }


        public IList<IDbSourceLink> GetAll()
        {
            return GetAll<IDbSourceLink>();
        }

        #endregion implementation of interface VELBELIO.Data.DB.IDbCitationLinkManager

        #region implementation of interface VELBELIO.Data.NextDB.Managers.Extended.IExtendedDbCitationLinkManager

        /// <summary>
        /// Each unique source ID from the provider is cast to int before the action runs; if the
        /// provider throws DataIsNotAvailableException, the exception is swallowed and the call
        /// returns normally.
        /// </summary>
        public void ProcessUniqueSourceIDs(Action<int> action, string filter, params object[] parameters)
        {
            try
            {
                SourceLinkProvider.ProcessUniqueSourceIDs(sourceId => action((int)sourceId), filter, parameters);
            }
            catch (DataIsNotAvailableException)
            {
            }
        }

        #endregion implementation of interface VELBELIO.Data.NextDB.Managers.Extended.IExtendedDbCitationLinkManager

        #region implementation of events
        public event EventHandler<DataEventArgs> CitationLinkSaved;
        #endregion implementation of events
    }
}
