/*
 * Creates the per-table provider objects for one open SQLite storage and hands back the same
 * instance on every later request. Each getter passes a cache key and a factory to Get, which
 * looks the key up in a shared dictionary and runs the factory only on a miss. The SyncManager
 * property keeps its own cached field but locks the same dictionary, so one lock guards both
 * caches. All providers except the two journal ones share the storage given to the constructor.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjectProvider.Journal;
using VELBELIO.Data.DF.SQLiteImpl.Providers;
using VELBELIO.Data.DF.Sync;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// The per-table providers of one open SQLite tree file, each made once on first request.
    /// </summary>
    public class SQLiteProviderManager : IDatabaseProviderManager
    {
        /// <summary>Service number of the FamilySearch hints in the SearchServiceHint table.</summary>
        public const int FamilySearchService = 1;

        /// <summary>Service number of the FindMyPast hints in the SearchServiceHint table.</summary>
        public const int FindMyPastService = 2;

        private readonly SQLiteStorage _storage;
        /// <summary>
        /// Maps each getter's key string to the provider it created; it is also the lock object for
        /// Get and SyncManager.
        /// </summary>
        private readonly Dictionary<string, object> _providers = new Dictionary<string, object>();
        /// <summary>
        /// Stays null until SyncManager is first read, then holds the one instance built there.
        /// </summary>
        private SyncManager _syncManager;

        public SQLiteProviderManager(SQLiteStorage storage)
        {
            _storage = storage;
        }

        /// <summary>The sync views of people, relationships, media files, master sources and repositories.</summary>
        public SyncManager SyncManager
        {
            get
            {
                // Same lock as Get, so two threads reading this at once still build only one
                // SyncManager.
                lock (_providers)
                {
                    // On the first read the null check fails and the assignment builds and stores
                    // the manager; every later read returns the stored one. The five sync
                    // providers each get the table of the matching NextDbUtil metadata, resolved
                    // through Table.
                    return _syncManager ?? (_syncManager = new SyncManager(
                        new SQLiteSyncObjectProvider(_storage, Table(NextDbUtil.Person)),
                        new SQLiteSyncObjectProvider(_storage, Table(NextDbUtil.Relationship)),
                        new SQLiteSyncObjectProvider(_storage, Table(NextDbUtil.MediaFile)),
                        new SQLiteSyncObjectProvider(_storage, Table(NextDbUtil.MasterSource)),
                        new SQLiteSyncObjectProvider(_storage, Table(NextDbUtil.Repository))));
                }
            }
        }

        /// <summary>
        /// Each getter's first call creates its provider; later calls return that same object for
        /// the life of this manager, whichever thread asks.
        /// </summary>
        public IPersonProvider GetPersonProvider() => Get("Person", () => new SQLitePersonProvider(_storage));
        public IFactProvider GetFactProvider() => Get("Fact", () => new SQLiteFactProvider(_storage));
        public IFactTypeProvider GetFactTypeProvider() => Get("FactType", () => new SQLiteFactTypeProvider(_storage));
        public IRelationshipProvider GetRelationshipProvider() => Get("Relationship", () => new SQLiteRelationshipProvider(_storage));
        public IChildProvider GetChildProvider() => Get("Child", () => new SQLiteChildProvider(_storage));
        public IPlaceProvider GetPlaceProvider() => Get("Place", () => new SQLitePlaceProvider(_storage));
        public ICategoryProvider GetCategoryProvider() => Get("Category", () => new SQLiteCategoryProvider(_storage));
        public ICategoryLinkProvider GetCategoryLinkProvider() => Get("CategoryLink", () => new SQLiteCategoryLinkProvider(_storage));
        public IMasterSourceProvider GetMasterSourceProvider() => Get("MasterSource", () => new SQLiteMasterSourceProvider(_storage));
        public ISourceProvider GetSourceProvider() => Get("Source", () => new SQLiteSourceProvider(_storage));
        public ISourceLinkProvider GetSourceLinkProvider() => Get("SourceLink", () => new SQLiteSourceLinkProvider(_storage));
        public IRepositoryProvider GetRepositoryProvider() => Get("Repository", () => new SQLiteRepositoryProvider(_storage));
        public IMediaFileProvider GetMediaFileProvider() => Get("MediaFile", () => new SQLiteMediaFileProvider(_storage));
        public IMediaFileOriginalProvider GetMediaFileOriginalProvider() => Get("MediaFileOriginal", () => new SQLiteMediaFileOriginalProvider(_storage));
        public IMediaLinkProvider GetMediaLinkProvider() => Get("MediaLink", () => new SQLiteMediaLinkProvider(_storage));
        public ITaskProvider GetTaskProvider() => Get("Task", () => new SQLiteTaskProvider(_storage));
        public IWebLinkProvider GetWebLinkProvider() => Get("WebLink", () => new SQLiteWebLinkProvider(_storage));
        public IPublicationProvider GetPublicationProvider() => Get("Publication", () => new SQLitePublicationProvider(_storage));
        public INoteProvider GetNoteProvider() => Get("Note", () => new SQLiteNoteProvider(_storage));
        public ISettingsProvider GetSettingsProvider() => Get("Settings", () => new SQLiteSettingsProvider(_storage));
        public IHistoryListProvider GetHistoryListProvider() => Get("HistoryList", () => new SQLiteHistoryListProvider(_storage));
        public IDeletedProvider GetDeletedProvider() => Get("Deleted", () => new SQLiteDeletedProvider(_storage));
        public IPersonExternalProvider GetPersonExternalProvider() => Get("PersonExternal", () => new SQLitePersonExternalProvider(_storage));
        public IDynamicFilterProvider GetDynamicFilterProvider() => Get("DynamicFilter", () => new SQLiteDynamicFilterProvider(_storage));
        public IDynamicFilterItemProvider GetDynamicFilterItemProvider() => Get("DynamicFilterItem", () => new SQLiteDynamicFilterItemProvider(_storage));
        /// <summary>
        /// Both hint getters build the same class over the SearchServiceHint table, but their keys
        /// differ, so each gets its own cached instance with its own service number: 1 for
        /// FamilySearch, 2 for FindMyPast.
        /// </summary>
        public ISearcheServiceHint GetFamilySearchHintProvider() => Get("FamilySearchHint", () => new SQLiteSearchServiceHintProvider(_storage, FamilySearchService));
        public ISearcheServiceHint GetFindMyPastHintProvider() => Get("FindMyPastHint", () => new SQLiteSearchServiceHintProvider(_storage, FindMyPastService));
        public IUndoProvider GetUndoProvider() => Get("Undo", () => new SQLiteUndoProvider(_storage));
        /// <summary>
        /// The journal and tree-vault journal providers are built without the storage.
        /// </summary>
        public IJournalProvider GetJournalProvider() => Get("Journal", () => new SQLiteJournalProvider());
        public ITreeVaultJournalProvider GetTreeVaultJournalProvider() => Get("TreeVaultJournal", () => new SQLiteTreeVaultJournalProvider());
        public IChangeCommandProvider GetChangeCommandProvider() => Get("ChangeCommand", () => new SQLiteChangeCommandProvider(_storage));
        public IChangeMacroCommandProvider GetChangeMacroCommandProvider() => Get("ChangeMacroCommand", () => new SQLiteChangeMacroCommandProvider(_storage));
        public IStickyNoteProvider GetStickyNoteProvider() => Get("StickyNote", () => new SQLiteStickyNoteProvider(_storage));
        public IContactProvider GetContactProvider() => Get("Contact", () => new SQLiteContactProvider(_storage));
        public IContactDetailProvider GetContactDetailProvider() => Get("ContactDetail", () => new SQLiteContactDetailProvider(_storage));
        public IAWNodeProvider GetAWNodeProvider() => Get("AWNode", () => new SQLiteAWNodeProvider(_storage));
        public IAWNodeMediaProvider GetAWNodeMediaProvider() => Get("AWNodeMedia", () => new SQLiteAWNodeMediaProvider(_storage));
        public IPersonGroupProvider GetPersonGroupProvider() => Get("PersonGroup", () => new SQLitePersonGroupProvider(_storage));
        public IWatermarkProvider GetWatermarkProvider() => Get("Watermark", () => new SQLiteWatermarkProvider(_storage));
        public IDnaMatchProvider GetDnaMatchProvider() => Get("DnaMatch", () => new SQLiteDnaMatchProvider(_storage));

        /// <summary>
        /// Look up the key, or create and store the provider on a miss, with all of it done under
        /// the lock. So the factory runs at most once per key, and a slow constructor makes other
        /// getters wait.
        /// </summary>
        private T Get<T>(string key, Func<T> create)
        {
            lock (_providers)
            {
                object provider;
                // A miss happens only on the first request for this key, because nothing here ever
                // removes an entry.
                if (!_providers.TryGetValue(key, out provider))
                {
                    provider = create();
                    _providers.Add(key, provider);
                }
                // Each key is used by exactly one getter, so the object stored under it is always
                // of that getter's type and the cast holds.
                return (T)provider;
            }
        }

        /// <summary>
        /// Gives the DbTable of a metadata object, so the SyncManager setup can pass the NextDbUtil
        /// entries directly.
        /// </summary>
        private static DbTable Table(IDbDataObjectMetaData metaData)
        {
            return metaData.Table;
        }
    }
}
