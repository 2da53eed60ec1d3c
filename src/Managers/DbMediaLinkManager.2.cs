/*
 * Maintains media-link rows, each tying a media file ID to another database object through that
 * object's ID and its table's link-table ID. It builds on the shared DbDataManager base and on a
 * media-link provider given to the constructor. AddMediaFile and RemoveMediaFile insert or delete
 * a link and then update the linked object's media counters when it is a media counter or
 * relationship. Lookups either filter on MediaFileID, LinkID and LinkTableID through the base
 * helpers or stream rows through provider callbacks, and the callback-based ones return empty or
 * zero results when DataIsNotAvailableException is raised. The sorted queries build sort
 * descriptors, ask the provider for a sorted task and wrap its result in a list that resolves
 * items through Get and GetCached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbMediaLinkManager : DbDataManager, IDbMediaLinkManager
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and exposed both as MediaLinkProvider and as the base
        /// DataProvider, so base operations and the media-specific queries use the same provider.
        /// </summary>
        private IMediaLinkProvider _mediaLinkProvider;

        #endregion

        /// <summary>
        /// Raised from OnSaved after the base notification has run.
        /// </summary>
        public event EventHandler<DataEventArgs> MediaLinkSaved;

        public DbMediaLinkManager(IVelbelioDatabaseNext nextDB, IMediaLinkProvider mediaLinkProvider)
            : base(nextDB)
        {
            _mediaLinkProvider = mediaLinkProvider;
        }
        protected override IDataObjectProvider DataProvider => MediaLinkProvider;

        public IMediaLinkProvider MediaLinkProvider => _mediaLinkProvider;

        protected override IDbDataObjectMetaData MetaData
        {
            get
            {
                return NextDbUtil.MediaLink;
            }
        }

        #region On saved

        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                // A subscribed MediaLinkSaved handler is enough on its own to make this true,
                // whatever the base decides.
                return base.HaveOnSavedToBeCalled || MediaLinkSaved != null;
            }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The delegate is copied to a local before the null check, so a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            var handler = MediaLinkSaved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Object creation and initialization

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Returns the concrete NextDbMediaLink so that EnumerateAllObjects can pass it as the item
        /// factory delegate. CreateDbDataObject also goes through it.
        /// </summary>
        NextDbMediaLink CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbMediaLink(ido, this);
        }

        public IDbMediaLink InsertObject(object[] data)
        {
            return (IDbMediaLink)InsertDataObject(data);
        }

        public bool SaveObject(IDbMediaLink dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbMediaLink dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        #endregion

        public bool RemoveMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile)
        {
            // A null media file returns false before any database lookup.
            if (mediaFile == null)
            {
                return false;
            }
            // Looks up the single link for this media file and object through
            // NextDB.DbMediaLinkManager. When no link exists, nothing is changed and false is
            // returned.
            var mediaLink = NextDB.DbMediaLinkManager.GetMediaLink(mediaFile.ID, dataObject);
            if (mediaLink != null)
            {
                NextDB.DbMediaLinkManager.RemoveObject(mediaLink);
                // For media counters the direct count drops by one and the object is saved before
                // AdjustLinkedMediaCounters receives the same object with -1. The increment in
                // AddMediaFile follows the same order.
                if (dataObject is IDbMediaCounter)
                {
                    ((IDbMediaCounter)dataObject).MediaDirectlyLinkedCount--;
                    dataObject.Save();
                    AdjustLinkedMediaCounters((IDbMediaCounter)dataObject, -1);
                }
                // Handled separately from the counter branch, so an object that is both a counter
                // and a relationship gets both updates.
                if (dataObject is IDbRelationship)
                {
                    ((NextDbRelationship)dataObject).UpdateMediaCounts(-1);
                }
                return true;
            }
            return false;
        }

        /// <summary>Adds a media file to a specified Data object e.g. Fact, Source, etc.</summary>
        /// <param name="dataObject">DB Data Object</param>
        /// <param name="mediaFile">DB Media File</param>
        /// <param name="order">Place a media file at the specific position among ordered set of medias assosiated with a data object. Pass -1 if you want to put it at the end of the list.</param>
        public bool AddMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile, int order)
        {
            bool ret = false;
            // A null object or null media file returns false and inserts nothing.
            if (dataObject == null || mediaFile == null)
            {
                return ret;
            }
            // Prevents duplicate links: if a row already has this media file ID, object ID and
            // link-table ID, nothing is inserted, no counters change and false is returned.
            if (!ObjectLinkedToMediaFile(dataObject, mediaFile))
            {
                IDictionary<string, object> dataValues = new Dictionary<string, object>();
                dataValues["LinkID"] = dataObject.ID;
                dataValues["LinkTableID"] = dataObject.Table.LinkTableID;
                dataValues["MediaFileID"] = mediaFile.ID;
                dataValues["Private"] = false;
                // The documented -1 is stored as FileOrder 0; any other value is stored unchanged,
                // e.g. order 3 gives FileOrder 3.
                dataValues["FileOrder"] = order == -1 ? 0 : order;
                // CurrentUTC is read twice, so CreateDate and UpdateDate come from separate reads.
                dataValues["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
                dataValues["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
                dataValues["UID"] = "";

                this.InsertNewDataObject<IDbMediaLink>(dataValues);

                // Counters change only after the insert call returns, with +1 mirroring the -1 in
                // RemoveMediaFile.
                if (dataObject is IDbMediaCounter)
                {
                    ((IDbMediaCounter)dataObject).MediaDirectlyLinkedCount++;
                    dataObject.Save();
                    AdjustLinkedMediaCounters((IDbMediaCounter)dataObject, 1);
                }
                if (dataObject is IDbRelationship)
                {
                    ((NextDbRelationship)dataObject).UpdateMediaCounts(1);
                }
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// All three columns must match. The first matching link is returned, or null if there is
        /// none. dataObject must be non-null because its ID and Table are read.
        /// </summary>
        public IDbMediaLink GetMediaLink(int mediaId, IDbDataObject dataObject)
        {
            KeyValuePair<string, object>[] filter = new KeyValuePair<string, object>[] {
                new KeyValuePair<string, object>("MediaFileID", mediaId),
                new KeyValuePair<string, object>("LinkID", dataObject.ID),
                new KeyValuePair<string, object>("LinkTableID", dataObject.Table.LinkTableID)
            };

            return GetAll<IDbMediaLink>(filter).FirstOrDefault();
        }

        public IList<IDbSource> GetAssociatedSources(IDbMediaFile mediaFile)
        {
            return GetAssociatedObjects<IDbSource>(NextDbUtil.Source, mediaFile);
        }

        public IList<IDbFact> GetAssociatedFacts(IDbMediaFile mediaFile)
        {
            return GetAssociatedObjects<IDbFact>(NextDbUtil.Fact, mediaFile);
        }

        public IList<IDbPerson> GetAssociatedPeople(IDbMediaFile mediaFile)
        {
            return GetAssociatedObjects<IDbPerson>(NextDbUtil.Person, mediaFile);
        }

        public IList<IDbPlace> GetAssociatedPlaces(IDbMediaFile mediaFile)
        {
            return GetAssociatedObjects<IDbPlace>(NextDbUtil.Place, mediaFile);
        }

        /// <summary>
        /// Asks the base for objects of the prototype's table linked to the media file, passing
        /// that table's link-table ID and table name. A null result becomes an empty list, so
        /// callers can enumerate without a check.
        /// </summary>
        private IList<T> GetAssociatedObjects<T>(IDbDataObjectMetaData prototype, IDbMediaFile mediaFile) where T : class, IDbDataObject
        {
            IList<T> objects = GetObjectsLinkedToMediaFile<T>(mediaFile.ID, prototype.Table.LinkTableID, prototype.Table.TableName);
            return objects ?? new List<T>();
        }

        /// <summary>
        /// Tag-based counterpart. It resolves the manager for the prototype's link-table ID through
        /// NextDB.ManagerByID and asks it for objects linked to the tag, turning null into an empty
        /// list.
        /// </summary>
        private IList<T> GetAssociatedObjects<T>(IDbDataObjectMetaData prototype, IDbTag tag) where T : class, IDbDataObject
        {
            IList<T> objects = (NextDB.ManagerByID((NextDbUtil.TableID)prototype.Table.LinkTableID) as DbDataManager).GetObjectsLinkedToTag<T>(tag.ID, prototype.Table.LinkTableID);
            if (objects == null)
            {
                objects = new List<T>();
            }
            return objects;
        }

        /// <summary>
        /// Gathers people directly linked to the media file and people reached through linked
        /// facts, sources and relationships. The list is not deduplicated, so a person reached by
        /// several paths appears once per path. When storage is not open, an empty list is
        /// returned.
        /// </summary>
        public IList<IDbPerson> GetAllAssociatedPeople(IDbMediaFile mediaFile)
        {
            List<IDbPerson> objects = new List<IDbPerson>();

            if (NextDB.Storage.IsOpen)
            {
                objects.AddRange(GetAssociatedPeople(mediaFile));

                // The fact, source and relationship lookups run while holding a lock on
                // DbMediaLink.Table, which serializes them with any other code locking that
                // object.
                lock (DbMediaLink.Table)
                {
                    foreach (IDbFact fact in GetAssociatedObjects<IDbFact>(NextDbUtil.Fact, mediaFile))
                    {
                        objects.AddRange(fact.AssociatedPeople);

                        // The fact refers to its relationships, which hold the person IDs; only IDs greater than zero are looked up.
                        foreach (IDbRelationship relationship in fact.AssociatedRelationships)
                        {
                            if (relationship.Person1ID > 0) 
                            {
                                objects.Add(NextDB.DbPersonManager.Get(relationship.Person1ID));    
                            }
                            if (relationship.Person2ID > 0)
                            {
                                objects.Add(NextDB.DbPersonManager.Get(relationship.Person2ID));    
                            }
                        }
                    }

                    foreach (IDbSource source in GetAssociatedObjects<IDbSource>(NextDbUtil.Source, mediaFile))
                    {
                        objects.AddRange(source.AssociatedPeople);
                    }

                    foreach (IDbRelationship relationship in GetAssociatedObjects<IDbRelationship>(NextDbUtil.Relationship, mediaFile))
                    {
                        // An ID of zero or less means there is no person on that side, so
                        // DbPersonManager.Get is skipped. Either side, both sides or neither may
                        // be added.
                        if (relationship.Person1ID > 0) 
                        {
                            objects.Add(NextDB.DbPersonManager.Get(relationship.Person1ID));    
                        }
                        if (relationship.Person2ID > 0)
                        {
                            objects.Add(NextDB.DbPersonManager.Get(relationship.Person2ID));    
                        }
                    }
                }
            }
            return objects;
        }

        /// <summary>Gets all MediaLinks associated with given MediaFile ID.</summary>
        /// <param name="mediaFileID">MediaFile ID.</param>
        /// <returns>A collection of MediaLink objects.</returns>
        public IList<IDbMediaLink> GetMediaLinks(int mediaFileID)
        {
            KeyValuePair<string, object>[] filter = new KeyValuePair<string, object>[] {
                new KeyValuePair<string, object>("MediaFileID", mediaFileID)
            };

            return GetAll<IDbMediaLink>(filter);
        }

        public int GetDirectlyLinkedMediaCount(IDbMasterSource dbObj)
        {
            // Counts this manager's link rows whose LinkID and LinkTableID match the object. The
            // base returns a long, which is narrowed to int.
            return (int)GetNumberOfObjectsByFilter("LinkID = ? AND LinkTableID = ?", new object[] { dbObj.ID, dbObj.Table.LinkTableID });
        }

        public int GetIndirectlyLinkedMediaCount(IDbMasterSource dbObj)
        {
            long sourceMediaCount = 0;

            try
            {
                // Passes the master source's ID together with the source table's link-table ID,
                // not the master source's own. If the provider raises DataIsNotAvailableException,
                // the count stays 0.
                sourceMediaCount = this.MediaLinkProvider.GetNumberOfMediaIndirectlyLinkedToMasterSource(dbObj.ID, NextDbSourceMetaData.Table.LinkTableID);
            }
            catch (DataIsNotAvailableException)
            {
            }
            
            return (int)sourceMediaCount;
        }

        public bool HasAssociatedMedia(IDbMasterSource dbObj)
        {
            bool hasAssociatedMedia = false;
            
            try
            {
                // Same arguments as GetIndirectlyLinkedMediaCount. If data is not available, the
                // result is false.
                hasAssociatedMedia = this.MediaLinkProvider.HasMediaIndirectlyLinkedToMasterSource(dbObj.ID, NextDbSourceMetaData.Table.LinkTableID);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return hasAssociatedMedia;
        }

        protected bool ObjectLinkedToMediaFile(IDbDataObject obj, IDbMediaFile mediaFile)
        {
            // The existence check that AddMediaFile relies on to avoid inserting a second
            // identical link.
            return this.GetNumberOfObjectsByFilter(
                @"MediaFileID = ? AND LinkID = ? AND LinkTableID = ?", 
                new object[]
                {
                    mediaFile.ID, 
                    obj.ID, 
                    obj.Table.LinkTableID
                }) > 0;
        }

        /// <summary>
        /// Gets IDbMediaLink object by IDataObject
        /// </summary>
        /// <param name="ido">IDataObject</param>
        /// <returns>IDbMediaLink</returns>
        protected IDbMediaLink Get(IDataObject ido)
        {
            return (IDbMediaLink)base.Get(ido);
        }

        protected IDbMediaLink GetCached(int objID)
        {
            return (IDbMediaLink)base.GetCached(objID);
        }

        public IList<IDbMediaLink> GetAll()
        {
            return GetAll<IDbMediaLink>();
        }

        /// <summary>
        /// Rebuilds the result on every access. The dictionary is used as a set: each key maps to
        /// itself. Links on fact, person and relationship rows count at once. Links on source rows
        /// are kept per source ID and count only if the citation-link manager reports that source
        /// ID among the unique source IDs of fact-table rows.
        /// </summary>
        public Dictionary<int, int> MediaIDsLinkedToAnyPerson
        {
            get
            {
                Dictionary<int, int> mediaIds = new Dictionary<int, int>();
                Dictionary<long, List<long>> sourceIdsWithMedia = new Dictionary<long, List<long>>();
                List<int> linkTableIds = new List<int>
                {
                    NextDbSourceMetaData.Table.LinkTableID,
                    NextDbFactMetaData.Table.LinkTableID,
                    NextDbPersonMetaData.Table.LinkTableID,
                    NextDbRelationshipMetaData.Table.LinkTableID
                };
                // One placeholder is added per table ID, so the four IDs give "LinkTableID IN
                // (?,?,?,?)", with the IDs passed as arguments in the same order.
                string filter = string.Format("LinkTableID IN ({0})", string.Join(",", linkTableIds.ConvertAll(v => "?").ToArray()));

                try
                {
                    // The callback's first argument is stored as the media ID and its second as
                    // the source key. Only rows from the source table are diverted into
                    // sourceIdsWithMedia.
                    MediaLinkProvider.ProcessMediaLinks((long id, long sourceId, int linkTableId) =>
                    {
                        if (linkTableId == NextDbSourceMetaData.Table.LinkTableID)
                        {
                            if (!sourceIdsWithMedia.ContainsKey(sourceId))
                            {
                                sourceIdsWithMedia.Add(sourceId, new List<long>());
                            }
                            sourceIdsWithMedia[sourceId].Add(id);
                            return;
                        }
                        // The ContainsKey check keeps a media ID that is linked several times from
                        // throwing on Add.
                        if (!mediaIds.ContainsKey((int)id))
                        {
                            mediaIds.Add((int)id, (int)id);
                        }
                    }, filter, linkTableIds.Cast<object>().ToArray());
                }
                catch (DataIsNotAvailableException)
                {
                }

                // If the provider raised DataIsNotAvailableException, sourceIdsWithMedia is empty
                // and this pass adds nothing. The pass itself is not wrapped in that catch.
                NextDB.DbCitationLinkManager.ProcessUniqueSourceIDs((int sourceId) =>
                {
                    if (sourceIdsWithMedia.ContainsKey(sourceId))
                    {
                        foreach (long mediaId in sourceIdsWithMedia[sourceId])
                        {
                            if (!mediaIds.ContainsKey((int)mediaId))
                            {
                                mediaIds.Add((int)mediaId, (int)mediaId);
                            }
                        }
                    }
                }, "LinkTableID = ?", new object[] { NextDbFactMetaData.Table.LinkTableID });

                return mediaIds;
            }
        }

        /// <summary>
        /// Collects distinct media file IDs linked to master-source or source rows, deduplicated
        /// with a list lookup. The result is empty when DataIsNotAvailableException is raised.
        /// </summary>
        public List<long> GetMediaIDSLinkedtoAnySource()
        {
            List<long> result = new List<long>();
            try
            {
                MediaLinkProvider.ProcessUniqueMediaFileIDs((long mid) =>
                {
                    if (!result.Contains(mid))
                    {
                        result.Add(mid);
                    }
                }, "LinkTableID IN (?, ?)", new object[] { NextDbMasterSourceMetaData.Table.LinkTableID, NextDbSourceMetaData.Table.LinkTableID });
            }
            catch (DataIsNotAvailableException)
            {
            }
            return result;
        }

        /// <summary>
        /// FileOrder is always the primary key and the chosen column the secondary one, both in the
        /// same direction. Caption uses default comparison and FileName natural comparison. Any
        /// other sort order throws NotImplementedException.
        /// </summary>
        private static IEnumerable<SortDescriptor> GetSortDecriptorsBySortOrder(MediaFileSortOrder sortOrder, bool isAscending = true)
        {
            SortDescriptor sortDescriptor;
            switch (sortOrder)
            {
                case MediaFileSortOrder.Caption:
                    sortDescriptor = new SortDescriptor("FileCaption", isAscending, SortDescriptorSortOrder.Default, null);
                    break;
                case MediaFileSortOrder.FileName:
                    sortDescriptor = new SortDescriptor("FileName", isAscending, SortDescriptorSortOrder.Natural, null);
                    break;
                default:
                    throw new NotImplementedException("Non-implemented getter for the passed sort order is required: " + sortOrder.ToString());
            }
            SortDescriptor orderDescriptor = new SortDescriptor("FileOrder", isAscending, SortDescriptorSortOrder.Default, null);
            return new SortDescriptor[] { orderDescriptor, sortDescriptor };
        }

        /// <summary>
        /// Wraps the provider's full enumeration and turns each item into a NextDbMediaLink through
        /// CreateDbDataObjectImpl.
        /// </summary>
        public IEnumerator<IDbMediaLink> EnumerateAllObjects()
        {
            return new DbObjectsEnumerator<IDbMediaLink>(
                DataProvider.EnumerateAllObjects(false, null).GetEnumerator(),
                CreateDbDataObjectImpl);
        }

        /// <summary>
        /// With deep set, the provider's all-linked query is used and distinct applies but
        /// isImageOnly is not passed. Otherwise only direct links are sorted, isImageOnly applies
        /// and distinct is unused. An unsupported sort order throws before any task is created.
        /// </summary>
        public Task<IDbUpdatableMediaLinkSortedList> GetSortedAllMediaLinksForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject, bool isImageOnly = false, bool isAscending = true, bool deep = true, bool distinct = false)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);
            Task<IUpdatableSortedDataProvider> sortedTask;
            if (deep)
            {
                sortedTask = _mediaLinkProvider.GetSortedAllMediaLinksLinkedToObject(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID, distinct);
            }
            else
            {
                sortedTask = _mediaLinkProvider.GetSorted(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID, isImageOnly);
            }
            return sortedTask.ContinueWith<IDbUpdatableMediaLinkSortedList>(t =>
            {
                // A faulted provider task rethrows its first inner exception, so the returned task
                // faults with that exception rather than with a nested AggregateException.
                if (t.Status == TaskStatus.Faulted)
                {
                    throw t.Exception.InnerException;
                }
                return new DbSearchableMediaLinkSortedList(t.Result,
                    new AccessorsDbObjectProvider<IDbMediaLink>(Get, GetCached));
            });
        }

        /// <summary>
        /// A null object sorts every media link. A master source uses the provider's master-source
        /// query, where isImageOnly is not passed. Any other object sorts only links pointing
        /// directly at it.
        /// </summary>
        public Task<IDbUpdatableMediaLinkSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder, IDbDataObject dataObject = null, bool isImageOnly = false, bool isAscending = true)
        {
            List<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending).ToList();
            Task<IUpdatableSortedDataProvider> sortedTask;
            if (dataObject == null)
            {
                // The cast selects the IDataObjectProvider GetSorted overload that takes only sort
                // descriptors.
                sortedTask = ((IDataObjectProvider)_mediaLinkProvider).GetSorted(sortDescriptors);
            }
            else if (dataObject is IDbMasterSource)
            {
                sortedTask = _mediaLinkProvider.GetSortedMediaLinksLinkedToMasterSource(sortDescriptors, dataObject.ID);
            }
            else
            {
                sortedTask = _mediaLinkProvider.GetSorted(sortDescriptors, dataObject.ID, dataObject.Table.LinkTableID, isImageOnly);
            }
            return sortedTask.ContinueWith<IDbUpdatableMediaLinkSortedList>(t =>
            {
                if (t.Status == TaskStatus.Faulted)
                {
                    throw t.Exception.InnerException;
                }
                return new DbSearchableMediaLinkSortedList(t.Result,
                    new AccessorsDbObjectProvider<IDbMediaLink>(Get, GetCached));
            });
        }
    }
}
