/*
 * Serves as the shared core of a genealogy database. It wraps one file-database storage object and
 * hands out one lazily built manager per table; most managers receive this instance and a data
 * provider taken from the storage's database manager. DbManagersList orders those managers by
 * table ID, and import, sync, exception-notifyee, cleanup and close calls fan out over that list
 * or the fields behind it. Change tracking takes the maximum version or update date across several
 * managers and caches it while update operations are suspended. The person filter runs one query
 * per new parameter set, caches the matching person and relationship IDs, and answers later
 * per-person calls from that cache. Transactions wrap the storage transaction in an optional
 * command boundary that is kept on commit and dropped on rollback.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Sync;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using VELBELIO.Shared.Logging;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Transactions;
using System.Xml;

namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// Derived classes supply CompactAndRepairDatabase and CreateBuilderForManager, and may
    /// override Close and the history-builder factory. One instance owns one storage object for its
    /// whole life, and every lazily created data manager receives this instance in its constructor.
    /// </summary>
    public abstract class VelbelioNextDatabaseManagerBase : IVelbelioDatabaseNext, IVelbelioDatabaseCore, IDbManagersProvider, IVelbelioHistoryCommandDescBuilderFactory
    {
        #region Private Fields
        /// <summary>
        /// Fixed at construction; providers, transactions, backups, logging and WAL mode all go
        /// through it. IsOpen checks it for null before asking the storage.
        /// </summary>
        private readonly IVelbelioFileDatabase _dbStorage;
        /// <summary>
        /// Last value pushed to the managers by the Syncing setter; assigning the same value again
        /// is ignored.
        /// </summary>
        private bool _syncing;
        /// <summary>
        /// Stored so that lazy getters can hand it to managers created later; null until
        /// SetExceptionNotifyee is called.
        /// </summary>
        private IExceptionNotifyee _exceptionNotifyee;
        /// <summary>
        /// Nesting depth of SuspendUpdateOperations, changed and read only through Interlocked.
        /// While it is above zero, GetLatestChange and GetLatestVersion return their cached values
        /// instead of querying the managers.
        /// </summary>
        private long _updateOperationsSuspendedCount;
        #endregion

        /// <summary>
        /// Only keeps the storage; no manager or provider exists until something first reads it.
        /// </summary>
        protected VelbelioNextDatabaseManagerBase(IVelbelioFileDatabase storage)
        {
            _dbStorage = storage;
        }

        #region Implementation IVelbelioDatabaseNext

        public IVelbelioFileDatabase Storage => _dbStorage;

        /// <summary>
        /// False when no storage was given, as well as when the storage reports it is closed.
        /// </summary>
        public bool IsOpen => _dbStorage != null && _dbStorage.IsOpen;

        /// <summary>
        /// False until the settings manager has been created, because the null-conditional yields
        /// null and null == true is false; InitializePrivitization creates it.
        /// </summary>
        protected bool IsPrivitized => _dbSettingsManager?.FilePrivatized == true;

        public string FileName => _dbStorage.FileName;

        /// <summary>
        /// Derived from FileName on every read, so it follows the storage's current file name.
        /// </summary>
        public string MediaDirectory => StorageProvider.GetMediaDirectory(FileName);

        /// <summary>
        /// Import mode flag behind the explicit Importing property; the setter changes it with side
        /// effects, while CancelImport clears it directly.
        /// </summary>
        private bool Importing;
        /// <summary>Holds an import's writes until it ends (commit) or is cancelled (rollback).</summary>
        private IDQTransaction _importTransaction;
        /// <summary>
        /// Latest change time stored as DateTime.ToBinary, so it fits in a long that Interlocked
        /// can read and write; returned while updates are suspended.
        /// </summary>
        private long _lastChange;
        /// <summary>
        /// Result of the last unsuspended GetLatestVersion that succeeded; 0 until one does.
        /// </summary>
        private long _lastVersion;
        #region filter results
        /// <summary>
        /// Person ID mapped to values of the matching items for the cached filter. Only the keys
        /// decide a match; the lists may be null, empty or hold fact values or note IDs.
        /// </summary>
        private Dictionary<int, List<object>> _lastFilterFactPerson;
        /// <summary>
        /// Relationship ID mapped to matching fact values. Only RunFactFilter fills it;
        /// PersonFilterMatch resets it to null before running any filter, so it is null for every
        /// other filter part.
        /// </summary>
        private Dictionary<int, List<object>> _lastFilterFactRelationship;

        /// <summary>
        /// Copy of the parameters the cached results were built for; an unequal parameter set makes
        /// PersonFilterMatch run the filter again.
        /// </summary>
        private PersonFilterParameters _lastFilterParameters;
        /// <summary>
        /// Relationship IDs collected on the way from notes, media or citations to people;
        /// AddPeopleFromFilteredRelationships turns each into both partners.
        /// </summary>
        private List<int> _filteredRelationship;
        /// <summary>
        /// Fact IDs collected the same way; AddPeopleFromFilteredFacts turns them into person keys
        /// or further relationship IDs.
        /// </summary>
        private List<int> _filteredFact;

        // There are 2 tables for child nature:
        // the link for person has natures 4, 5, and 6
        // the link for relationship has natures relationship 1, 2, and 3
        // These are the natures for the relationship link we are using 8/2018
        readonly RelationshipNature[] childNatures = new RelationshipNature[] { RelationshipNature.RelationshipChildNatural, RelationshipNature.RelationshipChildAdopted, RelationshipNature.RelationshipChildStep };
        // There are 2 tables for relationship nature:
        // the link for person has natures 0, 1, and 2
        // the link for relationship has natures 4, 5, 6 and 7
        // ~ There may be other natures in the relationship link table.
        // These are the natures for the relationship link we are using 8/2018
        readonly RelationshipNature[] unionNatures = new RelationshipNature[] { RelationshipNature.RelationSpouseMarriedNotCohabitation, RelationshipNature.RelationNonMaritalPartnersNotCohabitation, RelationshipNature.RelationshipUnionCivil };

        /// <summary>
        /// Media file IDs that passed the media or media-note filter, resolved to people through
        /// their media links.
        /// </summary>
        private List<int> _filteredMediaFiles;
        /// <summary>
        /// Citation IDs that passed the source or source-note filter, resolved to people through
        /// their citation links.
        /// </summary>
        private List<int> _filteredSources;

        #endregion
        #endregion

        #region Implementation IVelbelioDatabaseCore
        /// <summary>
        /// Switching on opens the import transaction before the managers begin importing, so their
        /// writes land inside it. Switching off lets the managers end first and commits afterwards.
        /// Setting the value it already has does nothing at all.
        /// </summary>
        bool IVelbelioDatabaseNext.Importing
        {
            get { return Importing; }
            set
            {
                if (Importing != value)
                {
                    if (value)
                        _importTransaction = _dbStorage.BeginTransaction(false, null);
                    // Importing still holds the old value here, so !Importing equals the new
                    // value: true makes each manager begin importing, false ends it with false as
                    // the argument.
                    ImportingStateChanging(!Importing);
                    Importing = value;
                    // The commit comes after the flag is cleared and after every manager has ended
                    // its import.
                    if (!value)
                        _importTransaction?.Commit();
                }
            }
        }

        bool IVelbelioDatabaseNext.Syncing
        {
            get { return _syncing; }
            set
            {
                // Only a real change is propagated, so repeated assignments do not touch the
                // managers.
                if (value != _syncing)
                {
                    _syncing = value;
                    // Reading DbManagersList builds every manager, so the first change of sync
                    // state creates all of them; null slots are skipped.
                    foreach (IDbDataManager dbManager in DbManagersList)
                    {
                        if (dbManager != null)
                        {
                            dbManager.Syncing = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when the user enters/exits xml import mode.
        /// </summary>
        /// <param name="currentVal">The import mode state changing from.</param>
        private void ImportingStateChanging(bool currentVal)
        {
            // The caller passes the state being switched to, not the old one: true begins
            // importing on each non-null manager, false ends it normally with false, in contrast
            // to CancelImport, which passes true.
            if (currentVal)
            {
                foreach (IDbDataManager dbManager in DbManagersList)
                {
                    dbManager?.BeginImporting();
                }
            }
            else
            {
                foreach (IDbDataManager dbManager in DbManagersList)
                {
                    dbManager?.EndImporting(false);
                }
            }
        }

        /// <summary>
        /// Cancels the import of a file that may have been canceled.
        /// </summary>
        void IVelbelioDatabaseNext.CancelImport()
        {
            // Does nothing outside import mode. Managers end with true, then the storage
            // transaction is rolled back so the import's writes are dropped. The flag is cleared
            // directly rather than through the setter, so no commit follows.
            if (Importing)
            {
                foreach (IDbDataManager dbManager in DbManagersList)
                {
                    dbManager?.EndImporting(true);
                }
                _importTransaction?.Rollback();
                Importing = false;
            }
        }


        #endregion
        #region Managers

        #region Managers Setup
        /// <summary>
        /// Get-only with no initializer, so it stays null unless a derived class overrides it.
        /// </summary>
        public virtual IVelbelioHistoryCommandDescBuilderFactory VelbelioHistoryCommandDescBuilderFactory { get; }

        /// <summary>
        /// Supplied by the derived class; the type argument names the manager the builder is made
        /// for.
        /// </summary>
        public abstract IVelbelioHistoryCommandDescBuilder CreateBuilderForManager<T>() where T : DbDataManager;

        /// <summary>
        /// Backing objects.
        /// </summary>
        #region Managers Private Fields
        private DbPlaceManager _dbPlaceManager;
        /// <summary>
        /// Backing fields for the lazy getters below; each stays null until its getter is first
        /// read.
        /// </summary>
        private DbFactManager _dbFactManager;
        private DbRelationshipManager _dbRelationshipManager;
        private DbPersonManager _dbPersonManager;
        private DbTagManager _dbTagManager;
        private DbTagLinkManager _dbTagLinkManager;
        private DbMasterSourceManager _dbMasterSourceManager;
        private DbCitationManager _dbCitationManager;
        private DbCitationLinkManager _dbCitationLinkManager;
        private DbMediaFileManager _dbMediaFileManager;
        private DbMediaLinkManager _dbMediaLinkManager;
        private DbFactTypeManager _dbFactTypeManager;
        private DbTaskManager _dbTaskManager;
        private DbRepositoryManager _dbRepositoryManager;
        private DbWebLinkManager _dbWebLinkManager;
        private DbChildRelationshipManager _dbChildRelationshipManager;
        private DbPublicationManager _dbPublicationManager;
        private DbNoteManager _dbNoteManager;
        private DbSettingsManager _dbSettingsManager;
        private SyncVersionManager _syncVersionManager;
        private DbHistoryListManager _dbHistoryListManager;
        private DbDeletedManager _dbDeletedManager;
        private DbPersonExternalManager _dbPersonExternalManager;
        private DbPersonGroupManager _dbPersonGroupManager;
        private DbDynamicFilterManager _dbDynamicFilterManager;
        private DbDynamicFilterItemManager _dbDynamicFilterItemManager;
        private DbSearchServiceHintManager _dbFamilySearchHintManager;
        private DbSearchServiceHintManager _dbFindMyPastHintManager;
        private IDbSyncManager _dbSyncManager;
        /// <summary>
        /// Public, so code outside this class can read or replace the undo manager directly,
        /// bypassing the lazy getter.
        /// </summary>
        public IDbUndoManager _dbUndoManager;
        protected IDbChangeLogManager _dbChangeLogManager;
        private IDbMediaFileOriginalManager _dbMediaFileOriginalManager;
        private IDbStickyNoteManager _dbStickyNoteManager;
        private IDbContactManager _dbContactManager;
        private IDbContactDetailManager _dbContactDetailManager;
        private IDbAWNodeManager _dbAwNodeManager;
        private IDbAWNodeMediaManager _dbAwNodeMediaManager;
        /// <summary>
        /// Built once by DbManagersList; Close reads this field rather than the property so that
        /// closing does not create managers.
        /// </summary>
        private List<IDbDataManager> _dbManagersList;
        #endregion


        /// <summary>
        /// The lazy getters in this region share one pattern: on first read the manager is built
        /// with this instance and the matching provider from the storage's database manager, then
        /// given the current exception notifyee; every later read returns that same object.
        /// </summary>
        IDbPlaceManager IDbManagersProvider.DbPlaceManager
        {
            get
            {
                if (_dbPlaceManager == null)
                {
                    _dbPlaceManager = new DbPlaceManager(this, _dbStorage.IDatabaseManager().GetPlaceProvider());
                    SetExceptionNotifyee(_dbPlaceManager, _exceptionNotifyee);
                }
                return _dbPlaceManager;
            }
        }

        IDbFactManager IDbManagersProvider.DbFactManager
        {
            get
            {
                if (_dbFactManager == null)
                {
                    _dbFactManager = new DbFactManager(this, _dbStorage.IDatabaseManager().GetFactProvider());
                    SetExceptionNotifyee(_dbFactManager, _exceptionNotifyee);
                }
                return _dbFactManager;
            }
        }

        IDbRelationshipManager IDbManagersProvider.DbRelationshipManager
        {
            get
            {
                if (_dbRelationshipManager == null)
                {
                    _dbRelationshipManager = new DbRelationshipManager(this, _dbStorage.IDatabaseManager().GetRelationshipProvider());
                    SetExceptionNotifyee(_dbRelationshipManager, _exceptionNotifyee);
                }
                return _dbRelationshipManager;
            }
        }

        IDbPersonManager IDbManagersProvider.DbPersonManager
        {
            get
            {
                if (_dbPersonManager == null)
                {
                    _dbPersonManager = new DbPersonManager(this, _dbStorage.IDatabaseManager().GetPersonProvider());
                    SetExceptionNotifyee(_dbPersonManager, _exceptionNotifyee);
                }
                return _dbPersonManager;
            }
        }

        IDbTagManager IDbManagersProvider.DbTagManager
        {
            get
            {
                if (_dbTagManager == null)
                {
                    // Tags are backed by the category provider; the tag link manager below uses
                    // the category link provider.
                    _dbTagManager = new DbTagManager(this, _dbStorage.IDatabaseManager().GetCategoryProvider());
                    SetExceptionNotifyee(_dbTagManager, _exceptionNotifyee);
                }
                return _dbTagManager;
            }
        }

        IDbTagLinkManager IDbManagersProvider.DbTagLinkManager
        {
            get
            {
                if (_dbTagLinkManager == null)
                {
                    _dbTagLinkManager = new DbTagLinkManager(this, _dbStorage.IDatabaseManager().GetCategoryLinkProvider());
                    SetExceptionNotifyee(_dbTagLinkManager, _exceptionNotifyee);
                }
                return _dbTagLinkManager;
            }
        }

        IDbMasterSourceManager IDbManagersProvider.DbMasterSourceManager
        {
            get
            {
                if (_dbMasterSourceManager == null)
                {
                    _dbMasterSourceManager = new DbMasterSourceManager(this, _dbStorage.IDatabaseManager().GetMasterSourceProvider());
                    SetExceptionNotifyee(_dbMasterSourceManager, _exceptionNotifyee);
                }
                return _dbMasterSourceManager;
            }
        }

        IDbCitationManager IDbManagersProvider.DbCitationManager
        {
            get
            {
                if (_dbCitationManager == null)
                {
                    // Citations are backed by the source provider, master sources by their own
                    // provider, and citation links by the source link provider.
                    _dbCitationManager = new DbCitationManager(this, _dbStorage.IDatabaseManager().GetSourceProvider());
                    SetExceptionNotifyee(_dbCitationManager, _exceptionNotifyee);
                }
                return _dbCitationManager;
            }
        }

        IDbCitationLinkManager IDbManagersProvider.DbCitationLinkManager
        {
            get
            {
                if (_dbCitationLinkManager == null)
                {
                    _dbCitationLinkManager = new DbCitationLinkManager(this, _dbStorage.IDatabaseManager().GetSourceLinkProvider());
                    SetExceptionNotifyee(_dbCitationLinkManager, _exceptionNotifyee);
                }
                return _dbCitationLinkManager;
            }
        }

        IDbMediaFileManager IDbManagersProvider.DbMediaFileManager
        {
            get
            {
                if (_dbMediaFileManager == null)
                {
                    _dbMediaFileManager = new DbMediaFileManager(this, _dbStorage.IDatabaseManager().GetMediaFileProvider());
                    SetExceptionNotifyee(_dbMediaFileManager, _exceptionNotifyee);
                }
                return _dbMediaFileManager;
            }
        }

        IDbMediaLinkManager IDbManagersProvider.DbMediaLinkManager
        {
            get
            {
                if (_dbMediaLinkManager == null)
                {
                    _dbMediaLinkManager = new DbMediaLinkManager(this, _dbStorage.IDatabaseManager().GetMediaLinkProvider());
                    SetExceptionNotifyee(_dbMediaLinkManager, _exceptionNotifyee);
                }
                return _dbMediaLinkManager;
            }
        }


        IDbFactTypeManager IDbManagersProvider.DbFactTypeManager
        {
            get
            {
                if (_dbFactTypeManager == null)
                {
                    _dbFactTypeManager = new DbFactTypeManager(this, _dbStorage.IDatabaseManager().GetFactTypeProvider());
                    SetExceptionNotifyee(_dbFactTypeManager, _exceptionNotifyee);
                }
                return _dbFactTypeManager;
            }
        }

        IDbTaskManager IDbManagersProvider.DbTaskManager
        {
            get
            {
                if (_dbTaskManager == null)
                {
                    _dbTaskManager = new DbTaskManager(this, _dbStorage.IDatabaseManager().GetTaskProvider());
                    SetExceptionNotifyee(_dbTaskManager, _exceptionNotifyee);
                }
                return _dbTaskManager;
            }
        }

        IDbRepositoryManager IDbManagersProvider.DbRepositoryManager
        {
            get
            {
                if (_dbRepositoryManager == null)
                {
                    _dbRepositoryManager = new DbRepositoryManager(this, _dbStorage.IDatabaseManager().GetRepositoryProvider());
                    SetExceptionNotifyee(_dbRepositoryManager, _exceptionNotifyee);
                }
                return _dbRepositoryManager;
            }
        }

        IDbWebLinkManager IDbManagersProvider.DbWebLinkManager
        {
            get
            {
                if (_dbWebLinkManager == null)
                {
                    _dbWebLinkManager = new DbWebLinkManager(this, _dbStorage.IDatabaseManager().GetWebLinkProvider());
                    SetExceptionNotifyee(_dbWebLinkManager, _exceptionNotifyee);
                }
                return _dbWebLinkManager;
            }
        }

        IDbChildRelationshipManager IDbManagersProvider.DbChildRelationshipManager
        {
            get
            {
                if (_dbChildRelationshipManager == null)
                {
                    // Child relationships are backed by the child provider.
                    _dbChildRelationshipManager = new DbChildRelationshipManager(this, _dbStorage.IDatabaseManager().GetChildProvider());
                    SetExceptionNotifyee(_dbChildRelationshipManager, _exceptionNotifyee);
                }
                return _dbChildRelationshipManager;
            }
        }

        IDbPublicationManager IDbManagersProvider.DbPublicationManager
        {
            get
            {
                if (_dbPublicationManager == null)
                {
                    _dbPublicationManager = new DbPublicationManager(this, _dbStorage.IDatabaseManager().GetPublicationProvider());
                    SetExceptionNotifyee(_dbPublicationManager, _exceptionNotifyee);
                }
                return _dbPublicationManager;
            }
        }

        IDbNoteManager IDbManagersProvider.DbNoteManager
        {
            get
            {
                if (_dbNoteManager == null)
                {
                    _dbNoteManager = new DbNoteManager(this, _dbStorage.IDatabaseManager().GetNoteProvider());
                    SetExceptionNotifyee(_dbNoteManager, _exceptionNotifyee);
                }
                return _dbNoteManager;
            }
        }

        /// <summary>
        /// Unlike most getters, a missing database manager or settings provider leaves the field
        /// null and returns null, and the next read tries again. IsPrivitized, GetChanges, the sync
        /// version manager and the suspend and resume methods all read through here.
        /// </summary>
        IDbSettingsManager IDbManagersProvider.DbSettingsManager
        {
            get
            {
                if (_dbSettingsManager == null)
                {
                    var provider = _dbStorage.IDatabaseManager()?.GetSettingsProvider();
                    if (provider != null)
                    {
                        _dbSettingsManager = new DbSettingsManager(this, provider);
                        SetExceptionNotifyee(_dbSettingsManager, _exceptionNotifyee);
                    }
                }
                return _dbSettingsManager;
            }
        }

        ISyncVersionManager IDbManagersProvider.SyncVersionManager
        {
            get
            {
                if (_syncVersionManager == null)
                    _syncVersionManager = new SyncVersionManager(((IDbManagersProvider)this).DbSettingsManager);
                return _syncVersionManager;
            }
        }

        IDbHistoryListManager IDbManagersProvider.DbHistoryListManager
        {
            get
            {
                if (_dbHistoryListManager == null)
                {
                    _dbHistoryListManager = new DbHistoryListManager(this, _dbStorage.IDatabaseManager().GetHistoryListProvider());
                    SetExceptionNotifyee(_dbHistoryListManager, _exceptionNotifyee);
                }
                return _dbHistoryListManager;
            }
        }

        IDbDeletedManager IDbManagersProvider.DbDeletedManager
        {
            get
            {
                if (_dbDeletedManager == null)
                {
                    _dbDeletedManager = new DbDeletedManager(this, _dbStorage.IDatabaseManager().GetDeletedProvider());
                    SetExceptionNotifyee(_dbDeletedManager, _exceptionNotifyee);
                }
                return _dbDeletedManager;
            }
        }

        IDbPersonExternalManager IDbManagersProvider.DbPersonExternalManager
        {
            get
            {
                if (_dbPersonExternalManager == null)
                {
                    _dbPersonExternalManager = new DbPersonExternalManager(this, _dbStorage.IDatabaseManager().GetPersonExternalProvider());
                    SetExceptionNotifyee(_dbPersonExternalManager, _exceptionNotifyee);
                }
                return _dbPersonExternalManager;
            }
        }

        IDbPersonGroupManager IDbManagersProvider.DbPersonGroupManager
        {
            get
            {
                if (_dbPersonGroupManager == null)
                {
                    _dbPersonGroupManager = new DbPersonGroupManager(this, _dbStorage.IDatabaseManager().GetPersonGroupProvider());
                    SetExceptionNotifyee(_dbPersonGroupManager, _exceptionNotifyee);
                }
                return _dbPersonGroupManager;
            }
        }

        IDbDynamicFilterManager IDbManagersProvider.DbDynamicFilterManager
        {
            get
            {
                if (_dbDynamicFilterManager == null)
                {
                    // The dynamic filter manager takes both the filter and the filter item
                    // providers; the item manager below is a separate object over the item
                    // provider alone.
                    var dynamicFilterProvider = _dbStorage.IDatabaseManager().GetDynamicFilterProvider();
                    var dynamicFilterItemProvider = _dbStorage.IDatabaseManager().GetDynamicFilterItemProvider();
                    _dbDynamicFilterManager = new DbDynamicFilterManager(this, dynamicFilterProvider, dynamicFilterItemProvider);
                    SetExceptionNotifyee(_dbDynamicFilterManager, _exceptionNotifyee);
                }
                return _dbDynamicFilterManager;
            }
        }

        IDbDynamicFilterItemManager IDbManagersProvider.DbDynamicFilterItemManager
        {
            get
            {
                if (_dbDynamicFilterItemManager == null)
                {
                    _dbDynamicFilterItemManager = new DbDynamicFilterItemManager(this, _dbStorage.IDatabaseManager().GetDynamicFilterItemProvider());
                    SetExceptionNotifyee(_dbDynamicFilterItemManager, _exceptionNotifyee);
                }
                return _dbDynamicFilterItemManager;
            }
        }

        ISearcheServiceHint IDbManagersProvider.DbFamilySearchHintManager
        {
            get
            {
                if (_dbFamilySearchHintManager == null)
                {
                    // The two hint managers share one class with different providers and are built
                    // without an exception notifyee.
                    _dbFamilySearchHintManager = new DbSearchServiceHintManager(this, _dbStorage.IDatabaseManager().GetFamilySearchHintProvider());
                }
                return _dbFamilySearchHintManager;
            }
        }

        ISearcheServiceHint IDbManagersProvider.DbFindMyPastHintManager
        {
            get
            {
                if (_dbFindMyPastHintManager == null)
                {
                    _dbFindMyPastHintManager = new DbSearchServiceHintManager(this, _dbStorage.IDatabaseManager().GetFindMyPastHintProvider());
                }
                return _dbFindMyPastHintManager;
            }
        }

        void IDbManagersProvider.SetCustomSyncManager(IDbSyncManager syncMgr)
        {
            // Replaces the sync manager outright and hands the new one the current notifyee;
            // passing null clears it.
            _dbSyncManager = syncMgr;
            if (_dbSyncManager != null)
                _dbSyncManager.SetExceptionNotifyee(_exceptionNotifyee);
        }

        /// <summary>
        /// No lazy creation: null until SetCustomSyncManager has been called.
        /// </summary>
        IDbSyncManager IDbManagersProvider.DbSyncManager => _dbSyncManager;

        public IDbUndoManager DbUndoManager
        {
            get
            {
                if (_dbUndoManager == null)
                {
                    // Built from the undo provider only, without this instance and without an
                    // exception notifyee.
                    _dbUndoManager = new DbUndoManager(_dbStorage.IDatabaseManager().GetUndoProvider());
                }
                return _dbUndoManager;
            }
        }

        /// <summary>
        /// Not cached: every read asks the storage's database manager for the provider again.
        /// </summary>
        public IJournalProvider JournalProvider => _dbStorage.IDatabaseManager().GetJournalProvider();
        /// <summary>
        /// Also not cached, and null when the storage has no database manager.
        /// </summary>
        public Data.DF.DataObjectProvider.Journal.ITreeVaultJournalProvider TreeVaultJournalJournalProvider => _dbStorage.IDatabaseManager()?.GetTreeVaultJournalProvider();

        public IDbChangeLogManager DbChangeLogManager
        {
            get
            {
                if (_dbChangeLogManager == null)
                {
                    // Reads both the change command and the change macro command providers.
                    _dbChangeLogManager = new DbChangeLogManager(this, _dbStorage.IDatabaseManager().GetChangeCommandProvider(), _dbStorage.IDatabaseManager().GetChangeMacroCommandProvider());
                    SetExceptionNotifyee(_dbChangeLogManager, _exceptionNotifyee);
                }
                return _dbChangeLogManager;
            }
        }

        /// <summary>
        /// Same lazy pattern written with ??; no notifyee is set at creation, though
        /// SetExceptionNotifyee reaches this manager once it exists.
        /// </summary>
        public IDbMediaFileOriginalManager DbMediaFileOriginalManager => _dbMediaFileOriginalManager ?? (_dbMediaFileOriginalManager = new DbMediaFileOriginalManager(this, _dbStorage.IDatabaseManager().GetMediaFileOriginalProvider()));

        public IDbStickyNoteManager DbStickyNoteManager
        {
            get
            {
                if (_dbStickyNoteManager == null)
                {
                    // Built without an exception notifyee.
                    _dbStickyNoteManager = new DbStickyNoteManager(this, _dbStorage.IDatabaseManager().GetStickyNoteProvider());
                }

                return _dbStickyNoteManager;
            }
        }

        public IDbContactManager DbContactManager
        {
            get
            {
                if (_dbContactManager == null)
                    _dbContactManager = new DbContactManager(this, _dbStorage.IDatabaseManager().GetContactProvider());
                return _dbContactManager;
            }
        }

        public IDbContactDetailManager DbContactDetailManager
        {
            get
            {
                if (_dbContactDetailManager == null)
                {
                    _dbContactDetailManager = new DbContactDetailManager(this, _dbStorage.IDatabaseManager().GetContactDetailProvider());
                }
                return _dbContactDetailManager;
            }
        }

        /// <summary>
        /// The AW node and AW node media managers follow the ?? pattern and are not given a
        /// notifyee.
        /// </summary>
        public IDbAWNodeManager DbAwNodeManager => _dbAwNodeManager ?? (_dbAwNodeManager = new DbAWNodeManager(this, _dbStorage.IDatabaseManager().GetAWNodeProvider()));

        public IDbAWNodeMediaManager DbAwNodeMediaManager => _dbAwNodeMediaManager ?? (_dbAwNodeMediaManager = new DbAWNodeMediaManager(this, _dbStorage.IDatabaseManager().GetAWNodeMediaProvider()));

        /// <summary>
        /// Each entry's position is its table ID, as the trailing comments name them, so
        /// ManagerByID indexes straight into it and tables without a manager hold null. Building
        /// the list reads every lazy getter, so the first read creates all managers. The watermark
        /// and DNA match managers exist only in this list, with no field or getter. The list is
        /// built once and never rebuilt.
        /// </summary>
        public List<IDbDataManager> DbManagersList
        {
            get
            {
                if (_dbManagersList == null)
                {
                    var mgr = (IDbManagersProvider)(this);
                    // 43 is only the starting capacity; 44 entries follow, filling indexes 0 to
                    // 43.
                    _dbManagersList = new List<IDbDataManager>(43);
                    // Index 0 is null; adding, removing or reordering any entry would shift every
                    // later index and make ManagerByID return the wrong manager.
                    _dbManagersList.Add(null);                                      //TableID.UNKNOWN_TABLE
                    _dbManagersList.Add(mgr.DbChildRelationshipManager);            //TableID.CHILD_TABLE
                    _dbManagersList.Add(mgr.DbFactManager);                         //TableID.FACT_TABLE
                    _dbManagersList.Add(mgr.DbFactTypeManager);                     //TableID.FACTTYPE_TABLE
                    _dbManagersList.Add(mgr.DbNoteManager);                         //TableID.NOTE_TABLE
                    _dbManagersList.Add(mgr.DbPersonManager);                       //TableID.PERSON_TABLE
                    _dbManagersList.Add(mgr.DbPlaceManager);                        //TableID.PLACE_TABLE
                    _dbManagersList.Add(mgr.DbRelationshipManager);                 //TableID.RELATIONSHIP_TABLE
                    _dbManagersList.Add(mgr.DbSettingsManager);                     //TableID.SETTING_TABLE
                    _dbManagersList.Add(mgr.DbTaskManager);                         //TableID.TASK_TABLE
                    _dbManagersList.Add(mgr.DbMasterSourceManager);                 //TableID.SOURCE_TABLE
                    _dbManagersList.Add(null);                                      //TableID.USER_TABLE
                    _dbManagersList.Add(mgr.DbRepositoryManager);                   //TableID.REPOSITORY_TABLE
                    _dbManagersList.Add(mgr.DbMediaFileManager);                    //TableID.MEDIA_TABLE
                    _dbManagersList.Add(mgr.DbMediaLinkManager);                    //TableID.ARTIFACT_LINK_TABLE
                    _dbManagersList.Add(null);                                      //TableID.HINT_TABLE
                    _dbManagersList.Add(mgr.DbCitationManager);                     //TableID.SOURCE_DETAIL_TABLE
                    _dbManagersList.Add(mgr.DbCitationLinkManager);                 //TableID.SOURCEDETAIL_LINK_TABLE
                    _dbManagersList.Add(null);                                      //TableID.EVENT_TABLE
                    _dbManagersList.Add(null);                                      //TableID.FACTDETAIL_TABLE
                    _dbManagersList.Add(null);                                      //TableID.EVENTLINKTABLE_TABLE
                    _dbManagersList.Add(mgr.DbPublicationManager);                  //TableID.PUBLICATION_TABLE
                    _dbManagersList.Add(mgr.DbHistoryListManager);                  //TableID.HISTORYLIST_TABLE
                    _dbManagersList.Add(mgr.DbDeletedManager);                      //TableID.DELETED_TABLE
                    _dbManagersList.Add(null);                                      //TableID.FILTER_BACKUP_TABLE
                    _dbManagersList.Add(mgr.DbWebLinkManager);                      //TableID.WEBLINK_TABLE
                    _dbManagersList.Add(mgr.DbTagManager);                          //TableID.CATEGORY_TABLE
                    _dbManagersList.Add(mgr.DbTagLinkManager);                      //TableID.CATEGORYLINK_TABLE
                    _dbManagersList.Add(null);                                      //TableID.RELATIONSHIP_LINK_TABLE
                    _dbManagersList.Add(null);                                      //TableID.PERSON_LINK_TABLE
                    _dbManagersList.Add(mgr.DbPersonExternalManager);               //TableID.PERSON_EXTERNAL_TABLE
                    _dbManagersList.Add(mgr.DbChangeLogManager);                    //TableID.CHANGESTACK_TABLE
                    _dbManagersList.Add(null);                                      //TableID.CHANGESTACKGROUP_TABLE
                    _dbManagersList.Add(mgr.DbDynamicFilterManager);                //TableID.DYNAMICFILTER_TABLE
                    _dbManagersList.Add(mgr.DbDynamicFilterItemManager);            //TableID.DYNAMICFILTERITEM_TABLE
                    // Created inline, so these two managers get no exception notifyee and are
                    // reachable only by index.
                    _dbManagersList.Add(new DbWatermarkManager(this, _dbStorage.IDatabaseManager().GetWatermarkProvider()));  //TableID.Watermark
                    _dbManagersList.Add(new DbDnaMatchManager(this, _dbStorage.IDatabaseManager().GetDnaMatchProvider()));    //TableID.DnaMatch
                    _dbManagersList.Add(null);                                      //TableID.FIND_MY_PAST_USER_DETAILS_TABLE
                    _dbManagersList.Add(mgr.DbMediaFileOriginalManager);            //TableID.MEDIA_ORIGINAL_TABLE
                    _dbManagersList.Add(mgr.DbStickyNoteManager);                   //TableID.STICKYNOTE_TABLE
                    _dbManagersList.Add(mgr.DbContactManager);                      //TableID.CONTACT_TABLE
                    _dbManagersList.Add(mgr.DbContactDetailManager);                //TableID.CONTACT_DETAIL_TABLE
                    _dbManagersList.Add(mgr.DbAwNodeManager);                       //TableID.AW_TABLE
                    _dbManagersList.Add(mgr.DbAwNodeMediaManager);                  //TableID.AW_MEDIA_TABLE

                }
                return _dbManagersList;
            }

        }

        /// <summary>
        /// Gets or sets the transaction command creator.
        /// @note Do not use unless you are implementing undo and/or
        /// logging of system changes.
        /// </summary>
        /// <value>The transaction command creator.</value>
        public Func<ICommandBoundary> TransactionCommandCreator { get; set; }

        IDbDataManager IDbManagersProvider.ManagerByID(NextDbUtil.TableID managerID)
        {
            // Accepts 0 to 43, the list's index range; anything else returns null, and so does a
            // table whose slot holds null. Example: 2 gives the fact manager, 11 gives null. The
            // first call builds the whole list.
            if ((int)managerID < 0 || (int)managerID > 43)
                return null;
            return DbManagersList[(int)managerID];
        }

        void IDbManagersProvider.SetExceptionNotifyee(IExceptionNotifyee exceptionNotifyee)
        {
            // Stored first so that managers created later get it from their getters; the calls
            // below reach only managers that already exist, since the helper skips null fields and
            // creates nothing.
            _exceptionNotifyee = exceptionNotifyee;
            SetExceptionNotifyee(_dbChildRelationshipManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbFactManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbFactTypeManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbNoteManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbPersonManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbPlaceManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbRelationshipManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbSettingsManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbTaskManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbMasterSourceManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbRepositoryManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbMediaFileManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbMediaLinkManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbCitationManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbCitationLinkManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbPublicationManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbHistoryListManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbDeletedManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbWebLinkManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbTagManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbTagLinkManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbPersonExternalManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbDynamicFilterManager, exceptionNotifyee);
            SetExceptionNotifyee(_dbMediaFileOriginalManager, exceptionNotifyee);
            // The sync manager is set externally, so it is only updated when one has been
            // supplied.
            if (_dbSyncManager != null)
                _dbSyncManager.SetExceptionNotifyee(exceptionNotifyee);
        }

        IExceptionNotifyee IDbManagersProvider.GetExceptionNotifyee()
        {
            return _exceptionNotifyee;
        }

        private void SetExceptionNotifyee(IDbDataManager dataManager, IExceptionNotifyee exceptionNotifyee)
        {
            // Null managers are skipped, and a manager already holding the same reference is not
            // set again, so repeated broadcasts cost only a comparison.
            if (dataManager == null)
                return;
            if (!(ReferenceEquals(dataManager.GetExceptionNotifyee(), exceptionNotifyee)))
                dataManager.SetExceptionNotifyee(exceptionNotifyee);
        }
        #endregion
        #endregion
        #region Implementation IVelbelioDatabaseCore
        /// <summary>
        /// This region forwards to the storage or to the public members above, adding no logic of
        /// its own.
        /// </summary>
        bool IDbManagersProvider.IsReadOnly => _dbStorage.IsReadOnly;

        bool IDbManagersProvider.IsPrivitized => IsPrivitized;

        bool IDbManagersProvider.Importing => Importing;

        IVelbelioFileDatabase IVelbelioDatabaseCore.Storage => Storage;

        bool IVelbelioDatabaseCore.IsOpen => IsOpen;

        string IVelbelioDatabaseCore.FileName => FileName;

        string IVelbelioDatabaseCore.MediaDirectory => MediaDirectory;

        /// <summary>
        /// Routed to the abstract method, so the derived class decides how compaction and repair
        /// are done.
        /// </summary>
        bool IVelbelioDatabaseCore.CompactAndRepairDatabase() => CompactAndRepairDatabase();

        void IVelbelioDatabaseNext.CopySyncDbTo(string filename) => _dbStorage.CopySyncDbTo(filename);
        void IVelbelioDatabaseNext.SaveAllChanges() => _dbStorage.SaveAllChanges();
        /// <summary>
        /// The callback receives an int progress value; how its bool result is used is up to the
        /// storage.
        /// </summary>
        IVelbelioFileDatabase IVelbelioDatabaseNext.FullBackupTo(string fileName, Func<int, bool> progreccCallBack)
       => _dbStorage.FullBackupTo(fileName, progreccCallBack);

        void IVelbelioDatabaseNext.CleanDatabase() => _dbStorage.CleanDatabase();
        #endregion

        #region Exports

        /// <summary>
        /// Writes each table whose manager has metadata as one child of a single root element; the
        /// child is named by the table's XmlGroup in lower case and holds all of that manager's
        /// objects. Reading DbManagersList creates all managers first. An existing file is
        /// overwritten, and true is returned whenever the method completes.
        /// </summary>
        bool IVelbelioDatabaseNext.ExportXml(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateElement("FamilyTreeMaker");
            doc.AppendChild(docNode);

            foreach (var dataManager in DbManagersList)
            {
                if ((dataManager?.ObjectMetaData) != null)
                {
                    docNode.AppendChild(ToXml<IDbDataObject>(doc, dataManager.ObjectMetaData.Table.XmlGroup.ToLower(), dataManager.GetAll()));
                }
            }
            // File.CreateText creates or truncates the file and writes UTF-8 text.
            StreamWriter writer = File.CreateText(fileName);
            writer.Write(doc.OuterXml);
            writer.Close();
            writer.Dispose();
            doc = null;
            return true;
        }

        /// <summary>
        /// Every item is cast to IDbDataObject, so a list of any other type throws. The facttypes
        /// group keeps only IDs above 999 and the categories group only IDs above 99; other groups
        /// keep everything. Example: fact types 12 and 1005 yield a single child node, for 1005.
        /// </summary>
        public static XmlNode ToXml<I>(XmlDocument doc, string nodeName, IList<I> objectList)
        {
            XmlNode nodeList = doc.CreateElement(nodeName);
            bool isFactTypes = nodeName.Equals("facttypes");
            bool isCategories = nodeName.Equals("categories");
            foreach (I dbObj in objectList)
            {
                IDbDataObject obj = (IDbDataObject)dbObj;
                if (!isFactTypes || obj.ID > 999)
                {
                    if (!isCategories || obj.ID > 99)
                    {
                        nodeList.AppendChild(obj.ToXmlNode(doc));
                    }
                }
            }
            return nodeList;
        }

        #endregion

        /// <summary>IsPrivitized reads the settings manager's field, so the manager is made here.</summary>
        void IVelbelioDatabaseNext.InitializePrivitization() => _ = ((IDbManagersProvider)this).DbSettingsManager;

        /// <summary>
        /// Implemented by the derived class; the explicit IVelbelioDatabaseCore member forwards
        /// here.
        /// </summary>
        protected abstract bool CompactAndRepairDatabase();

        /// <summary>
        /// Reads _dbManagersList rather than the property, so closing does not create managers only
        /// to dispose them; Distinct stops a manager that is in both sequences from being disposed
        /// twice.
        /// </summary>
        protected virtual void Close()
        {
            // The managers with background work are disposed whether or not DbManagersList was read.
            foreach (IDisposable dataManager in (_dbManagersList ?? Enumerable.Empty<IDbDataManager>()).Concat(new IDbDataManager[] { _dbChangeLogManager, _dbDynamicFilterManager }).OfType<IDisposable>().Distinct())
                dataManager.Dispose();
            // The storage is closed last, after the managers have been disposed.
            _dbStorage.Close();
        }

        void IVelbelioDatabaseCore.Close()
        {
            Close();
        }

        public void ForceCleanup()
        {
            // Goes through the property, so managers not yet created are built just to be cleaned
            // up.
            foreach (IDbDataManager dataManager in DbManagersList)
                dataManager?.ForceCleanup();
        }

        /// <summary>
        /// Gets the Sync changes between begin and end.
        /// </summary>
        /// <param name="begin">The begin.</param>
        /// <param name="end">The end.</param>
        /// <returns>List&lt;TaldaTor.Shared.Interfaces.SyncEntry&gt;.</returns>
        ICollection<DataChangeEntry> IVelbelioDatabaseNext.GetChanges(long begin, long end)
        {
            // Reports five object kinds in order: people, relationships, media files, master
            // sources and repositories, followed by deletes and possibly one settings entry. For
            // each kind only IDs that the manager reports as updated in the range appear; an ID
            // also found in the provider's created set is marked Add, any other Update. Example:
            // updated {3, 7}, created {7} gives 3 as Update and 7 as Add.
            List<DataChangeEntry> changeEntries = new List<DataChangeEntry>();

            IDbManagersProvider nextDb = this;

            // Created IDs come from the sync providers of the storage's sync manager, not from the
            // data managers.
            SyncManager syncMgr = _dbStorage.IDatabaseManager().SyncManager;

            IList<int> updateIds = nextDb.DbPersonManager.GetUpdatedObjectsIdBetweenSyncVersions(begin, end);
            // A HashSet makes each Add-or-Update check a constant-time lookup; created IDs are
            // converted to int to compare with the update list.
            var add = new HashSet<int>(syncMgr.SyncPersonProvider.GetCreatedObjectsIdBetweenSyncVersions(begin, end).Select(id => (int)id));
            foreach (int personId in updateIds)
            {
                DataOperation operation = add.Contains(personId) ? DataOperation.Add : DataOperation.Update;
                changeEntries.Add(new DataChangeEntry()
                {
                    ItemID = personId,
                    ItemType = typeof(IDbPerson),
                    Operation = operation,
                });
            }

            updateIds = nextDb.DbRelationshipManager.GetUpdatedObjectsIdBetweenSyncVersions(begin, end);
            add = new HashSet<int>(syncMgr.SyncRelationshipProvider.GetCreatedObjectsIdBetweenSyncVersions(begin, end).Select(id => (int)id));
            foreach (int relationshipId in updateIds)
            {
                DataOperation operation = add.Contains(relationshipId) ? DataOperation.Add : DataOperation.Update;
                changeEntries.Add(new DataChangeEntry()
                {
                    ItemID = relationshipId,
                    ItemType = typeof(IDbRelationship),
                    Operation = operation
                });
            }

            // The media manager is reached through IDbDataManager for the version query.
            updateIds = ((IDbDataManager)nextDb.DbMediaFileManager).GetUpdatedObjectsIdBetweenSyncVersions(begin, end);
            add = new HashSet<int>(syncMgr.SyncArtifactProvider.GetCreatedObjectsIdBetweenSyncVersions(begin, end).Select(id => (int)id));
            foreach (int mediaFileId in updateIds)
            {
                DataOperation operation = add.Contains(mediaFileId) ? DataOperation.Add : DataOperation.Update;
                changeEntries.Add(new DataChangeEntry()
                {
                    ItemID = mediaFileId,
                    ItemType = typeof(IDbMediaFile),
                    Operation = operation
                });
            }

            updateIds = nextDb.DbMasterSourceManager.GetUpdatedObjectsIdBetweenSyncVersions(begin, end);
            add = new HashSet<int>(syncMgr.SyncSourceProvider.GetCreatedObjectsIdBetweenSyncVersions(begin, end).Select(id => (int)id));
            foreach (int msId in updateIds)
            {
                DataOperation operation = add.Contains(msId) ? DataOperation.Add : DataOperation.Update;
                changeEntries.Add(new DataChangeEntry()
                {
                    ItemID = msId,
                    ItemType = typeof(IDbMasterSource),
                    Operation = operation
                });
            }

            updateIds = nextDb.DbRepositoryManager.GetUpdatedObjectsIdBetweenSyncVersions(begin, end);
            add = new HashSet<int>(syncMgr.SyncRepositoryProvider.GetCreatedObjectsIdBetweenSyncVersions(begin, end).Select(id => (int)id));
            foreach (int repId in updateIds)
            {
                DataOperation operation = add.Contains(repId) ? DataOperation.Add : DataOperation.Update;
                changeEntries.Add(new DataChangeEntry()
                {
                    ItemID = repId,
                    ItemType = typeof(IDbRepository),
                    Operation = operation
                });
            }

            // A null result from the deleted manager adds nothing.
            ICollection<DataChangeEntry> deletes = nextDb.DbDeletedManager.GetDeletesBetweenSyncVersion(begin, end);
            if (deletes != null)
                changeEntries.AddRange(deletes);

            // The window (begin, end] of the records, so a home person set at the latest version is
            // reported. The settings change is keyed by the home person ID.
            if (nextDb.DbSettingsManager.LatestSyncVersion > begin && nextDb.DbSettingsManager.LatestSyncVersion <= end)
                changeEntries.Add(new DataChangeEntry()
                {
                    ItemID = nextDb.DbSettingsManager.HomePerson,
                    ItemType = typeof(IDbSetting),
                    Operation = DataOperation.Update
                });

            return changeEntries;
        }

        ICollection<DataChangeEntry> IVelbelioDatabaseNext.GetChangesInMediaOnly(long begin, long end)
        {
            // Follows the same rule as the media part of GetChanges, without the other kinds,
            // deletes or the settings entry.
            List<DataChangeEntry> changeEntries = new List<DataChangeEntry>();

            VelbelioNextDatabaseManagerBase nextDb = this;

            SyncManager syncMgr = _dbStorage.IDatabaseManager().SyncManager;

            IList<int> updateIds = ((IDbDataManager)((IDbManagersProvider)nextDb).DbMediaFileManager).GetUpdatedObjectsIdBetweenSyncVersions(begin, end);
            HashSet<int> add = new HashSet<int>(syncMgr.SyncArtifactProvider.GetCreatedObjectsIdBetweenSyncVersions(begin, end).Select(id => (int)id));
            foreach (int mediaFileId in updateIds)
            {
                DataOperation operation = add.Contains(mediaFileId) ? DataOperation.Add : DataOperation.Update;
                changeEntries.Add(new DataChangeEntry()
                {
                    ItemID = mediaFileId,
                    ItemType = typeof(IDbMediaFile),
                    Operation = operation
                });
            }

            return changeEntries;
        }

        DateTime IVelbelioDatabaseNext.GetLatestChange()
        {
            // While updates are suspended the cached value is decoded with DateTime.FromBinary;
            // before any unsuspended call has stored one the cache is 0, which decodes to
            // DateTime.MinValue.
            long suspended = Interlocked.Read(ref _updateOperationsSuspendedCount);
            if (suspended > 0)
            {
                return DateTime.FromBinary(Interlocked.Read(ref _lastChange)); // return the previously saved value.
            }

            try
            {
                // The 1970-01-01 UTC entry sets a floor, so the result is never earlier than that
                // date even when every table is empty. The manager fields are read directly, not
                // through the lazy properties; reading DbManagersList first creates them all. A
                // failure lands in the catch, and the 1970 value is returned without updating the
                // cache.
                _ = DbManagersList;
                DateTime value = new[] { new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                   _dbPersonManager.GetMaxDateTime("UpdateDate"),
                   _dbCitationManager.GetMaxDateTime("UpdateDate"),
                   _dbFactManager.GetMaxDateTime("UpdateDate"),
                   _dbMasterSourceManager.GetMaxDateTime("UpdateDate"),
                   _dbRepositoryManager.GetMaxDateTime("UpdateDate"),
                   _dbMediaFileManager.GetMaxDateTime("UpdateDate"),
                   _dbDeletedManager.GetMaxDateTime("DeleteDate")
               }.Max();
                // Cached only on success, so a failed read leaves the previous cached value in
                // place.
                Interlocked.Exchange(ref _lastChange, value.ToBinary());
                return value;
            }
            catch (Exception)
            {
            }
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        long IVelbelioDatabaseNext.GetLatestVersion()
        {
            // While updates are suspended the cached version is returned; it is 0 until an
            // unsuspended call has succeeded.
            long suspended = Interlocked.Read(ref _updateOperationsSuspendedCount);
            if (suspended > 0)
            {
                return Interlocked.Read(ref _lastVersion); // return the previously saved value.
            }
            try
            {
                // The manager fields are read directly, not through the lazy properties; reading
                // DbManagersList first creates them all. A failure is swallowed and 1 is returned.
                _ = DbManagersList;
                // Largest of people, citations, facts, master sources, repositories, media files,
                // deletions and the settings' latest sync version; a missing manager counts as 0,
                // so with every value 0 the result is 0.
                long value = (new long[] {
                    _dbPersonManager.GetMaxVersion(),
                    _dbCitationManager?.GetMaxVersion() ?? 0,
                    _dbFactManager?.GetMaxVersion() ?? 0,
                    _dbMasterSourceManager?.GetMaxVersion() ?? 0,
                    _dbRepositoryManager?.GetMaxVersion() ?? 0,
                    _dbMediaFileManager?.GetMaxVersion() ?? 0,
                    _dbDeletedManager?.GetMaxVersion() ?? 0,
                    _dbSettingsManager?.LatestSyncVersion ?? 0
                }
                ).Max();
                // Stored atomically so other threads reading the cache see a whole value.
                Interlocked.Exchange(ref _lastVersion, value);
                return value;
            }
            catch (Exception)
            {
            }
            return 1;
        }

        #region Filters
        /// <summary>
        /// Check to see if a person matches the filter.
        /// </summary>
        /// <param name="person"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        bool IVelbelioDatabaseNext.PersonFilterMatch(IDbPerson person, PersonFilterParameters parameters)
        {
            // The whole-database filter runs only when the parameters differ from the cached set;
            // any run of calls with equal parameters costs one query. A person matches when its ID
            // is a key in the person map or, for fact filters, when one of its relationships is a
            // key in the relationship map.
            bool foundMatch = false;
            if (_lastFilterParameters == null || !parameters.Equals(_lastFilterParameters))
            {

                // A copy is cached, so later changes to the caller's object cannot leave results
                // that look current; relationship results are cleared here because only the fact
                // filter fills them again.
                _lastFilterParameters = new PersonFilterParameters(parameters);
                _lastFilterFactRelationship = null;
                // default shares the fact-filter branch, so any filter part not listed runs
                // RunFactFilter.
                switch (parameters.FilterPart)
                {
                    case FilterPart.Value:
                    case FilterPart.Date:
                    case FilterPart.Place:
                    case FilterPart.Any:
                    default:
                        RunFactFilter(parameters);
                        break;
                    case FilterPart.Note:
                    case FilterPart.MediaNote:
                    case FilterPart.SourceNote:
                        RunNoteFilter(parameters);
                        break;
                    case FilterPart.Union:
                    case FilterPart.Nature:
                    case FilterPart.RelationshipStatus:
                        RunUnionRelationshipFilter(parameters);
                        break;
                    case FilterPart.ChildNature:
                        RunChildRelationshipFilter(parameters);
                        break;
                    case FilterPart.SourceCitation:
                        RunSourceFilter(parameters);
                        break;
                    case FilterPart.MediaFile:
                    case FilterPart.MediaCaption:
                        RunMediaFilter(parameters);
                        break;
                    case FilterPart.StickyNotes:
                        RunStickyNotesFilter(parameters);
                        break;
                }
            }

            // Every Run method assigns _lastFilterFactPerson, so it is set whenever parameters are
            // cached; ResetFilter clears both together.
            foundMatch = _lastFilterFactPerson.ContainsKey(person.ID);

            if (!foundMatch)
            {
                if (_lastFilterFactRelationship != null)
                {
                    foreach (IDbRelationship rel in person.Relationships)
                    {
                        foundMatch = _lastFilterFactRelationship.ContainsKey(rel.ID);
                        if (foundMatch)
                            break;
                    }
                }
            }
            // AdoptedRelationshipCount always inverts the result. IsNotEqualTo inverts it except
            // for ChildNature, RelationshipStatus, Nature and Union, whose filters already apply
            // <> in their query or compare counts themselves. Example: a Date filter with
            // IsNotEqualTo collects people whose fact date equals the value, and inverting yields
            // everyone else.
            if (parameters.FilterExpression == FilterCriteria.AdoptedRelationshipCount || (parameters.FilterExpression == FilterCriteria.IsNotEqualTo && parameters.FilterPart != FilterPart.ChildNature && parameters.FilterPart != FilterPart.RelationshipStatus && parameters.FilterPart != FilterPart.Nature && parameters.FilterPart != FilterPart.Union))
                foundMatch = !foundMatch;
            return foundMatch;
        }

        /// <summary>
        /// Fills both result maps in one pass over the facts the query selects. The lambda gives
        /// each fact a value, and a non-null value, or the Any part, records the fact's person or
        /// relationship.
        /// </summary>
        private void RunFactFilter(PersonFilterParameters parameters)
        {
            IVelbelioDatabaseNext dbase = this;

            // Starting capacities are half the person and relationship counts plus one.
            _lastFilterFactPerson = new Dictionary<int, List<object>>(((IDbManagersProvider)dbase).DbPersonManager.ObjectsCount / 2 + 1);
            _lastFilterFactRelationship = new Dictionary<int, List<object>>(((IDbManagersProvider)dbase).DbRelationshipManager.ObjectsCount / 2 + 1);
            List<object> filterValues = new List<object>();
            StringBuilder sb = new StringBuilder();
            // Example: FactType 5, FilterDepth None and a person fact give 'LinkTableID = ? AND
            // FactTypeID = ? AND Preferred = 1' with values [person link table ID, 5]. With
            // FactType -1 and any depth other than None the clause is empty and every fact is
            // processed.
            if (parameters.FactType > -1)
            {
                sb.AppendFormat("{0} = ?", "LinkTableID");
                filterValues.Add(parameters.IsUnionFact ? NextDbRelationshipMetaData.Table.LinkTableID : NextDbPersonMetaData.Table.LinkTableID);
                sb.AppendFormat(" AND {0} = ?", "FactTypeID");
                filterValues.Add(parameters.FactType);
                if (parameters.FilterDepth == FilterDepth.None)
                {
                    // Depth None limits the search to preferred facts.
                    sb.AppendFormat(" AND {0} = 1", "Preferred");
                }
            }
            else
            {
                if (parameters.FilterDepth == FilterDepth.None)
                {
                    sb.AppendFormat("{0} = 1", "Preferred");
                }
            }
            Action<IDbFact> processMethod = fact =>
            {
                object factItemValue = null; // can be: date/time (int), text (string), place id (int) or " " (string)

                // Person facts are recognised by TableID.Person; every other fact is treated as a
                // relationship fact further down.
                bool isPersonFact = fact.TableId == (int)NextDbUtil.TableID.Person;
                FactTypeID factTypeId = (FactTypeID)fact.FactTypeId;

                if (parameters.FilterPart == FilterPart.Date)
                {
                    // && binds tighter than ||, so undefined-relationship and UE_MULTI facts are
                    // skipped unless a specific fact type was requested.
                    if (factTypeId != FactTypeID.REL_UNDEFINEDRELATIONSHIP && factTypeId != FactTypeID.UE_MULTI || parameters.FactType >= 0)
                    {
                        int date = 0;
                        Date theDate = null;
                        if (fact.Date != null)
                        {
                            // A fact without a date keeps date 0 and an empty dateText.
                            date = fact.Date.GetDate1();
                            theDate = fact.Date.DecodeDate();
                        }
                        string dateText = string.Empty;
                        if (theDate != null)
                        {
                            dateText = theDate.ToString();
                        }

                        // Equal and not-equal both collect facts with an equal date;
                        // PersonFilterMatch inverts the result for not-equal.
                        if (parameters.FilterExpression == FilterCriteria.IsEqualTo || parameters.FilterExpression == FilterCriteria.IsNotEqualTo)
                        {
                            if (parameters.MatchDateOrValue == date)
                            {
                                factItemValue = date;
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.IsBefore)
                        {
                            // Keyword dates are skipped for before and after, and date 0 is
                            // excluded here so undated facts do not count as before every value.
                            if (!(theDate is KeywordDate) && parameters.MatchDateOrValue > date && date != 0)
                            {
                                factItemValue = date;
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.IsAfter)
                        {
                            // With a non-negative match value, an undated fact (0) can never be
                            // after it.
                            if (!(theDate is KeywordDate) && parameters.MatchDateOrValue < date)
                            {
                                factItemValue = date;
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.IsNotEmpty)
                        {
                            // The empty tests look at the decoded date text, not the stored
                            // number.
                            if (dateText.Length > 0)
                            {
                                factItemValue = date;
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.IsEmpty)
                        {
                            if (dateText.Length == 0)
                            {
                                factItemValue = date;
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.Contains)
                        {
                            if (dateText.Length > 0 && CompareText(parameters, dateText))
                            {
                                factItemValue = date;
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.DoesNotContain)
                        {
                            if (dateText.Length > 0 && !CompareText(parameters, dateText))
                            {
                                factItemValue = date;
                            }
                        }
                    }
                }
                else if (parameters.FilterPart == FilterPart.Value)
                {
                    if (factTypeId != FactTypeID.REL_UNDEFINEDRELATIONSHIP && factTypeId != FactTypeID.UE_MULTI || parameters.FactType >= 0)
                    {
                        bool foundMatch = false;
                        string text = fact.Text;
                        if (parameters.FilterExpression == FilterCriteria.IsNotEmpty)
                        {
                            // Any non-empty text counts, and the text itself becomes the recorded
                            // value.
                            if (!string.IsNullOrEmpty(text))
                            {
                                factItemValue = text;
                            }
                            else
                            {
                                factItemValue = null;
                            }
                        }

                        else if (parameters.FilterExpression == FilterCriteria.IsEmpty)
                        {
                            // '//' counts as empty, as do null and empty text; the value becomes
                            // the text or an empty string, so it is non-null and marks a match.
                            if (string.IsNullOrEmpty(text) || text.Equals("//"))
                            {
                                factItemValue = text ?? String.Empty;
                            }
                            else
                            {
                                factItemValue = null;
                            }
                        }
                        else if (!string.IsNullOrEmpty(text))
                        {
                            // All other expressions need text: empty text never matches, not even
                            // for DoesNotContain.
                            if (parameters.FilterExpression == FilterCriteria.DoesNotContain)
                            {
                                foundMatch = !CompareText(parameters, text);
                            }
                            else
                            {
                                foundMatch = CompareText(parameters, text);
                            }
                            factItemValue = foundMatch ? text : null;
                        }
                        else
                        {
                            factItemValue = null;
                        }
                    }
                }
                else if (parameters.FilterPart == FilterPart.Place)
                {
                    if (factTypeId != FactTypeID.REL_UNDEFINEDRELATIONSHIP && factTypeId != FactTypeID.UE_MULTI || parameters.FactType >= 0)
                    {
                        int id = fact.PlaceID;
                        // A place ID of 0 means no place; any positive ID means one is set.
                        if (parameters.FilterExpression == FilterCriteria.IsEmpty)
                        {
                            if (id == 0)
                            {
                                factItemValue = id;
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.IsNotEmpty)
                        {
                            if (id > 0)
                            {
                                factItemValue = id;
                            }
                        }
                        else
                        {
                            bool foundMatch = false;
                            string placeName = "";
                            // Text tests compare against the place's name; a place that cannot be
                            // found gives no match.
                            IDbPlace place = ((IDbManagersProvider)dbase).DbPlaceManager.Get(id);
                            if (place != null)
                            {
                                placeName = place.Name;
                                if (parameters.FilterExpression == FilterCriteria.DoesNotContain)
                                {
                                    foundMatch = !CompareText(parameters, placeName);
                                }
                                else
                                {
                                    foundMatch = CompareText(parameters, placeName);
                                }
                                if (foundMatch)
                                {
                                    factItemValue = id;
                                }
                            }
                        }
                    }
                }
                else if (parameters.FilterPart == FilterPart.Any)
                {
                    // Any always passes the gate below with a blank value; Contains and
                    // DoesNotContain then narrow it further.
                    factItemValue = " ";
                }

                if (factItemValue != null || parameters.FilterPart == FilterPart.Any)
                {
                    bool isEmptyFilter = parameters.FilterExpression == FilterCriteria.IsEmpty;
                    bool isNotEmptyFilter = parameters.FilterExpression == FilterCriteria.IsNotEmpty;
                    if (parameters.FilterPart == FilterPart.Any)
                    {
                        // The fact is kept if its begin date text matches, else if its text
                        // passes, negated for DoesNotContain, else if its place name matches; only
                        // the text test is negated.
                        if (parameters.FilterExpression == FilterCriteria.Contains || parameters.FilterExpression == FilterCriteria.DoesNotContain)
                        {
                            bool foundMatch = false;
                            Date factBeginDate = null;
                            if (fact.Date != null)
                            {
                                // Only the first date of the fact is rebuilt into a Date to get
                                // its text.
                                factBeginDate = Date.CreateInstance((uint)fact.Date.GetDate1());
                            }
                            if (factBeginDate != null)
                            {
                                foundMatch = CompareText(parameters, factBeginDate.ToString());
                            }
                            string factText;
                            if (!foundMatch)
                            {
                                factText = fact.Text ?? String.Empty;
                                foundMatch = CompareText(parameters, factText);
                                if (parameters.FilterExpression == FilterCriteria.DoesNotContain)
                                {
                                    foundMatch = !foundMatch;
                                }
                            }
                            if (!foundMatch)
                            {
                                int placeId = fact.PlaceID;
                                if (placeId > 0)
                                {
                                    IDbPlace place = ((IDbManagersProvider)dbase).DbPlaceManager.Get(placeId);
                                    if (place != null)
                                    {
                                        foundMatch = CompareText(parameters, place.Name);
                                    }
                                }
                            }
                            if (!foundMatch)
                            {
                                // return ends only this fact's lambda call; the remaining facts
                                // are still processed.
                                return;
                            }
                        }
                    }
                    // For Any with an empty or not-empty test only undefined-relationship facts
                    // count, judged by their text with '//' treated as empty; every other fact is
                    // ignored.
                    if (parameters.FilterPart == FilterPart.Any && (isEmptyFilter || isNotEmptyFilter))
                    {
                        if (factTypeId == FactTypeID.REL_UNDEFINEDRELATIONSHIP)
                        {
                            string val = string.Empty;
                            if (fact.Text != null)
                            {
                                val = fact.Text;
                            }
                            bool isEmptyTextFact = string.IsNullOrEmpty(val) || val.Equals("//");
                            if (isNotEmptyFilter)
                            {
                                isEmptyTextFact = !isEmptyTextFact;
                            }
                            if (isEmptyTextFact)
                            {
                                AddFactInfoToLastFilterFactPerson(fact, factItemValue);
                            }
                        }
                    }
                    else
                    {
                        if (isPersonFact)
                        {
                            // Undefined-relationship and UE_MULTI person facts are left out only
                            // when no fact type was chosen and the expression is a relationship
                            // count.
                            if (factTypeId != FactTypeID.REL_UNDEFINEDRELATIONSHIP && factTypeId != FactTypeID.UE_MULTI || parameters.FactType >= 0 || (parameters.FilterExpression != FilterCriteria.RelationshipCount && parameters.FilterExpression != FilterCriteria.AdoptedRelationshipCount))
                            {
                                AddFactInfoToLastFilterFactPerson(fact, factItemValue);
                            }
                        }
                        else
                        {
                            // Relationship facts are keyed by the relationship they belong to;
                            // PersonFilterMatch then checks each person's relationships against
                            // these keys.
                            int id = fact.LinkId;
                            if (_lastFilterFactRelationship.ContainsKey(id))
                            {
                                _lastFilterFactRelationship[id].Add(factItemValue);
                            }
                            else
                            {
                                _lastFilterFactRelationship[id] = new List<object>();
                                _lastFilterFactRelationship[id].Add(factItemValue);
                            }
                        }
                    }
                }
            };
            ((IDbManagersProvider)dbase).DbFactManager.FilterAndProcess(processMethod, sb.ToString(), filterValues.ToArray());
        }

        /// <summary>
        /// Appends the value under the fact's LinkId, so a person with several matching facts
        /// collects all of their values in one list.
        /// </summary>
        private void AddFactInfoToLastFilterFactPerson(IDbFact fact, object factInfo)
        {
            int id = fact.LinkId;
            if (_lastFilterFactPerson.ContainsKey(id))
            {
                _lastFilterFactPerson[id].Add(factInfo);
            }
            else
            {
                _lastFilterFactPerson[id] = new List<object>();
                _lastFilterFactPerson[id].Add(factInfo);
            }
        }

        private void RunNoteFilter(PersonFilterParameters parameters)
        {
            // Caches the parameters, as PersonFilterMatch does before calling here, then runs the
            // note search.
            _lastFilterParameters = new PersonFilterParameters(parameters);
            FilterNotes(parameters);
        }

        /// <summary>
        /// Notes are selected by the table they hang on: relationships, people and facts always,
        /// plus media files for MediaNote, plus citations and master sources for SourceNote.
        /// Matching notes are then routed by that table and resolved to person IDs.
        /// </summary>
        private void FilterNotes(PersonFilterParameters parameters)
        {
            bool addValues = false;
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            _filteredRelationship = new List<int>();
            _filteredFact = new List<int>();
            List<int> linkTableId = new List<int>()
            {
                NextDbRelationshipMetaData.Table.LinkTableID,
                NextDbPersonMetaData.Table.LinkTableID,
                NextDbFactMetaData.Table.LinkTableID,
            };
            if (parameters.FilterPart == FilterPart.MediaNote)
            {
                linkTableId.Add(NextDbMediaFileMetaData.Table.LinkTableID);
                _filteredMediaFiles = new List<int>();
            }
            if (parameters.FilterPart == FilterPart.SourceNote)
            {
                linkTableId.AddRange(new[] { NextDbSourceMetaData.Table.LinkTableID, NextDbMasterSourceMetaData.Table.LinkTableID });
                _filteredSources = new List<int>();
            }
            StringBuilder sb = new StringBuilder();
            // One placeholder per table keeps the clause and the value array the same length;
            // example: SourceNote gives ' LinkTableID IN (?,?,?,?,?)'.
            sb.AppendFormat(" {0} IN ({1})", "LinkTableID", string.Join(",", linkTableId.ConvertAll(s => "?").ToArray()));
            VelbelioNextDatabaseManagerBase nextDb = this;
            Action<IDbNote> processMethod = dbNote =>
            {
                addValues = false;
                string noteText = dbNote.Text;
                // Count expressions accept any non-empty note, Contains and DoesNotContain use
                // CompareText, and any other expression accepts none.
                if (parameters.FilterExpression == FilterCriteria.RelationshipCount || parameters.FilterExpression == FilterCriteria.AdoptedRelationshipCount)
                {
                    if (noteText.Length > 0)
                    {
                        addValues = true;
                    }
                }
                else if (parameters.FilterExpression == FilterCriteria.Contains)
                {
                    if (CompareText(parameters, noteText))
                    {
                        addValues = true;
                    }
                }
                else if (parameters.FilterExpression == FilterCriteria.DoesNotContain)
                {
                    if (!CompareText(parameters, noteText))
                    {
                        addValues = true;
                    }
                }
                if (addValues)
                {
                    int tableId = dbNote.TableId;
                    // For MediaNote only notes on media files are kept; notes on people,
                    // relationships and facts that the query also returns are dropped.
                    if (parameters.FilterPart == FilterPart.MediaNote)
                    {
                        if (tableId == NextDbMediaFileMetaData.Table.LinkTableID)
                        {
                            _filteredMediaFiles.Add(dbNote.LinkId);
                        }
                    }
                    else if (parameters.FilterPart == FilterPart.SourceNote)
                    {
                        int id = dbNote.TableId;
                        int linkId = dbNote.LinkId;
                        // Only notes on citations are kept. They give citation IDs, which
                        // AddPeopleFromFilteredSources resolves.
                        if (id == NextDbSourceMetaData.Table.LinkTableID)
                        {
                            _filteredSources.Add(linkId);
                        }
                    }
                    else
                    {
                        if (tableId == NextDbPersonMetaData.Table.LinkTableID)
                        {
                            // A person note stores its note ID; a later note for the same person
                            // replaces it, which does not change the match because only the key is
                            // read.
                            _lastFilterFactPerson[dbNote.LinkId] = new List<object>();
                            _lastFilterFactPerson[dbNote.LinkId].Add(dbNote.ID);
                        }
                        else if (tableId == NextDbRelationshipMetaData.Table.LinkTableID)
                        {
                            _filteredRelationship.Add(dbNote.LinkId);
                        }
                        else if (tableId == NextDbFactMetaData.Table.LinkTableID)
                        {
                            _filteredFact.Add(dbNote.LinkId);
                        }
                    }
                }
            };
            ((IDbManagersProvider)nextDb).DbNoteManager.FilterAndProcess(processMethod, sb.ToString(), linkTableId.Cast<object>().ToArray());
            // Facts are resolved before relationships, because relationship facts add to
            // _filteredRelationship.
            if (parameters.FilterPart == FilterPart.MediaNote)
            {
                AddPeopleFromFilteredMediaFiles();
            }
            else if (parameters.FilterPart == FilterPart.SourceNote)
            {
                AddPeopleFromFilteredSources();
            }
            else
            {
                AddPeopleFromFilteredFacts();
                AddPeopleFromFilteredRelationships();
            }
        }

        private void AddPeopleFromFilteredFacts()
        {
            // Person facts add their person, and relationship facts add their relationship to
            // _filteredRelationship, so this must run before AddPeopleFromFilteredRelationships.
            // Facts with a LinkId of 0 or below are skipped.
            foreach (int fId in _filteredFact)
            {
                IDbFact fact = ((IDbManagersProvider)this).DbFactManager.Get(fId);
                if (fact.TableId == NextDbPersonMetaData.Table.LinkTableID)
                {
                    if (fact.LinkId > 0)
                    {
                        // Null value: only the key matters for a match.
                        _lastFilterFactPerson[fact.LinkId] = null;
                    }
                }
                else if (fact.TableId == NextDbRelationshipMetaData.Table.LinkTableID)
                {
                    if (fact.LinkId > 0)
                    {
                        _filteredRelationship.Add(fact.LinkId);
                    }
                }
            }
        }

        private void AddPeopleFromFilteredRelationships()
        {
            // Adds both partners of each collected relationship, skipping IDs of 0 or below; an
            // existing entry's value is replaced by an empty list. Duplicate relationship IDs do
            // no harm, since indexer assignment overwrites.
            foreach (int fId in _filteredRelationship)
            {
                IDbRelationship relationship = ((IDbManagersProvider)this).DbRelationshipManager.Get(fId);
                if (relationship.Person1ID > 0)
                {
                    _lastFilterFactPerson[relationship.Person1ID] = new List<object>();
                }
                if (relationship.Person2ID > 0)
                {
                    _lastFilterFactPerson[relationship.Person2ID] = new List<object>();
                }
            }
        }


        private void RunUnionRelationshipFilter(PersonFilterParameters parameters)
        {
            // Nature and RelationshipStatus filter relationships in the query; Union counts each
            // person's relationships and compares the count. Relationships lacking either partner
            // are ignored in both cases.
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            Dictionary<int, int> spouseCount = new Dictionary<int, int>();
            // IsEqualTo gives '=', every other expression '<>'.
            string oper = parameters.FilterExpression == FilterCriteria.IsEqualTo ? "=" : "<>";
            VelbelioNextDatabaseManagerBase nextDb = this;
            List<object> filterValues = new List<object>();
            StringBuilder sb = new StringBuilder();
            if (parameters.FilterPart != FilterPart.Union)
            {
                // Example: RelationshipStatus with IsNotEqualTo gives ' Status <> ?' bound to
                // MatchDateOrValue. Union adds no clause, so every relationship is read.
                sb.AppendFormat(" {0} {1} ?", parameters.FilterPart == FilterPart.RelationshipStatus ? "Status" : "Nature", oper);
                filterValues.Add(parameters.MatchDateOrValue);
            }
            Action<IDbRelationship> processMethod = delegate (IDbRelationship dbRelationship)
            {
                int id1 = dbRelationship.Person1ID;
                int id2 = dbRelationship.Person2ID;
                if (id1 > 0 && id2 > 0)
                {
                    if (parameters.FilterPart != FilterPart.Union)
                    {
                        _lastFilterFactPerson[id1] = null;
                        _lastFilterFactPerson[id2] = null;
                    }
                    else
                    {
                        if (spouseCount.ContainsKey(id1))
                        {
                            spouseCount[id1]++;
                        }
                        else
                        {
                            spouseCount[id1] = 1;
                        }
                        if (spouseCount.ContainsKey(id2))
                        {
                            spouseCount[id2]++;
                        }
                        else
                        {
                            spouseCount[id2] = 1;
                        }
                    }
                }
            };
            ((IDbManagersProvider)nextDb).DbRelationshipManager.FilterAndProcess(processMethod, sb.ToString(), filterValues.ToArray());
            // Only people found in at least one relationship are in spouseCount, so only they can
            // match. Example: a person in 2 relationships matches IsGreaterThan 1 and IsNotEqualTo
            // 1, but not IsLessThan 2.
            if (parameters.FilterPart == FilterPart.Union)
            {
                foreach (KeyValuePair<int, int> elem in spouseCount)
                {
                    if (parameters.FilterExpression == FilterCriteria.IsEqualTo)
                    {
                        if (elem.Value == parameters.MatchDateOrValue)
                        {
                            _lastFilterFactPerson[elem.Key] = null;
                        }
                    }
                    else if (parameters.FilterExpression == FilterCriteria.IsNotEqualTo)
                    {
                        if (elem.Value != parameters.MatchDateOrValue)
                        {
                            _lastFilterFactPerson[elem.Key] = null;
                        }
                    }
                    else if (parameters.FilterExpression == FilterCriteria.IsGreaterThan)
                    {
                        if (elem.Value > parameters.MatchDateOrValue)
                        {
                            _lastFilterFactPerson[elem.Key] = null;
                        }
                    }
                    else if (parameters.FilterExpression == FilterCriteria.IsLessThan)
                    {
                        if (elem.Value < parameters.MatchDateOrValue)
                        {
                            _lastFilterFactPerson[elem.Key] = null;
                        }
                    }
                }
            }
        }

        private void RunChildRelationshipFilter(PersonFilterParameters parameters)
        {
            // Selects child links whose first or second nature equals the value (or differs from
            // it, for any other expression) and adds the link's PersonId.
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            string oper = parameters.FilterExpression == FilterCriteria.IsEqualTo ? "=" : "<>";
            StringBuilder stringBuilder = new StringBuilder();
            VelbelioNextDatabaseManagerBase nextDb = this;
            List<object> values = new List<object>();
            // Example: IsNotEqualTo gives ' Nature1 <> ? OR Nature2 <> ?', with the value bound
            // twice.
            stringBuilder.AppendFormat(" {0} {1} ? OR {2} {1} ?", "Nature1", oper, "Nature2");
            values.Add(parameters.MatchDateOrValue);
            values.Add(parameters.MatchDateOrValue);

            Action<IDbChildRelationship> processMethod = dbChildRelationship =>
            {
                int id1 = dbChildRelationship.PersonId;
                if (id1 > 0)
                {
                    _lastFilterFactPerson[id1] = null;
                }
            };
            ((IDbManagersProvider)nextDb).DbChildRelationshipManager.FilterAndProcess(processMethod, stringBuilder.ToString(), values.ToArray());
        }


        private void RunMediaFilter(PersonFilterParameters parameters)
        {
            // Reads every media file: MediaFile accepts each one with a positive ID, MediaCaption
            // tests description and caption. The files that pass are then resolved to people
            // through their links.
            _filteredMediaFiles = new List<int>();
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            _filteredRelationship = new List<int>();
            _filteredFact = new List<int>();
            VelbelioNextDatabaseManagerBase nextDb = this;
            Action<IDbMediaFile> processMethod = delegate (IDbMediaFile dbMediaFile)
            {
                int id = dbMediaFile.ID;
                if (id > 0)
                {
                    if (parameters.FilterPart != FilterPart.MediaFile)
                    {
                        string description = dbMediaFile.Description;
                        string caption = dbMediaFile.Caption;
                        // DoesNotContain needs both fields to fail, Contains needs either one to
                        // match; other expressions add nothing.
                        if (parameters.FilterExpression == FilterCriteria.DoesNotContain)
                        {
                            if (!CompareText(parameters, description) && !CompareText(parameters, caption))
                            {
                                _filteredMediaFiles.Add(id);
                            }
                        }
                        else if (parameters.FilterExpression == FilterCriteria.Contains)
                        {
                            if (CompareText(parameters, description))
                            {
                                _filteredMediaFiles.Add(id);
                            }
                            else if (CompareText(parameters, caption))
                            {
                                _filteredMediaFiles.Add(id);
                            }
                        }
                    }
                    else
                    {
                        _filteredMediaFiles.Add(id);
                    }
                }
            };
            ((IDbManagersProvider)nextDb).DbMediaFileManager.FilterAndProcess(processMethod, null, new object[] { });
            AddPeopleFromFilteredMediaFiles();
        }

        /// <summary>
        /// Runs the sticky notes filter.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void RunStickyNotesFilter(PersonFilterParameters parameters)
        {
            _lastFilterParameters = new PersonFilterParameters(parameters);
            // Notes marked Deleted and notes without a PersonID are left out.
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            // Distinct is required because Dictionary.Add throws on a duplicate key, and one
            // person can have several sticky notes. The property creates the sticky-note manager
            // when it does not exist yet.
            foreach (var personId in DbStickyNoteManager.GetAll().Cast<IDbStickyNote>().Where(n => n.ProcessingStatus != ProcessingStatus.Deleted && n.PersonID != null).Select(n => (int)n.PersonID.Value).Distinct().ToArray())
                _lastFilterFactPerson.Add(personId, null);
        }

        private void AddPeopleFromFilteredMediaFiles()
        {
            // Follows each file's media links to the person, relationship or fact they point at; a
            // file with a null link list is skipped. Facts, then relationships, are resolved at
            // the end.
            foreach (int mFileId in _filteredMediaFiles)
            {
                IList<IDbMediaLink> mLinks = ((IDbManagersProvider)this).DbMediaLinkManager.GetMediaLinks(mFileId);

                if (mLinks == null)
                    continue;
                foreach (IDbMediaLink mLink in mLinks)
                {
                    IDbLinkObject linkObj = mLink;
                    int id = linkObj.TableId;
                    int linkId = linkObj.LinkId;
                    if (id == NextDbPersonMetaData.Table.LinkTableID)
                    {
                        _lastFilterFactPerson[linkId] = null;
                    }
                    else if (id == NextDbRelationshipMetaData.Table.LinkTableID)
                    {
                        _filteredRelationship.Add(linkId);
                    }
                    else if (id == NextDbFactMetaData.Table.LinkTableID)
                    {
                        _filteredFact.Add(linkId);
                    }
                }
            }
            AddPeopleFromFilteredFacts();
            AddPeopleFromFilteredRelationships();
        }

        private void RunSourceFilter(PersonFilterParameters parameters)
        {
            // Two passes: master sources first, then citations, whose outcome depends on the first
            // pass. Matching citations are then resolved to people through their citation links.
            _filteredSources = new List<int>();
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            _filteredRelationship = new List<int>();
            _filteredFact = new List<int>();
            // Used as a set of master source IDs; the stored values are never read.
            Dictionary<int, object> _filteredMasterSources = new Dictionary<int, object>();
            VelbelioNextDatabaseManagerBase nextDb = this;
            Action<IDbMasterSource> processMethod1 = delegate (IDbMasterSource dbMasterSource)
            {
                // Count expressions take every master source, Contains and DoesNotContain take
                // those whose comments, title, author, publisher name or location match, and any
                // other expression takes none.
                if (parameters.FilterExpression != FilterCriteria.RelationshipCount && parameters.FilterExpression != FilterCriteria.AdoptedRelationshipCount)
                {
                    if (parameters.FilterExpression == FilterCriteria.Contains || parameters.FilterExpression == FilterCriteria.DoesNotContain)
                    {
                        // For DoesNotContain this records the master sources that do match, which
                        // the citation pass then excludes.
                        if (CompareText(parameters, dbMasterSource.Comments) || CompareText(parameters, dbMasterSource.Title) || CompareText(parameters, dbMasterSource.Author) || CompareText(parameters, dbMasterSource.PublisherName) || CompareText(parameters, dbMasterSource.PublisherLocation))
                        {
                            int masterSourceId = dbMasterSource.ID;
                            _filteredMasterSources[masterSourceId] = "";
                        }
                    }
                }
                else
                {
                    int masterSourceId = dbMasterSource.ID;
                    _filteredMasterSources[masterSourceId] = "";
                }
            };
            ((IDbManagersProvider)nextDb).DbMasterSourceManager.FilterAndProcess(processMethod1, null, new object[] { });
            Action<IDbSource> processMethod2 = delegate (IDbSource dbSource)
            {
                int masterSourceId = dbSource.MasterSourceID;
                if (parameters.FilterExpression != FilterCriteria.RelationshipCount && parameters.FilterExpression != FilterCriteria.AdoptedRelationshipCount)
                {
                    string comment = dbSource.Comment;
                    string footnote = dbSource.Footnote;
                    string pageNumber = dbSource.PageNumber;
                    if (parameters.FilterExpression == FilterCriteria.Contains)
                    {
                        // Contains: a citation matches through a recorded master source or through
                        // its own comment, footnote, page number or abbreviation.
                        if (_filteredMasterSources.ContainsKey(masterSourceId))
                        {
                            int citationId = dbSource.ID;
                            _filteredSources.Add(citationId);
                        }
                        else if (CompareText(parameters, comment) || CompareText(parameters, footnote) || CompareText(parameters, pageNumber) || CompareText(parameters, dbSource.Abbreviated))
                        {
                            int citationId = dbSource.ID;
                            _filteredSources.Add(citationId);
                        }
                    }
                    else if (parameters.FilterExpression == FilterCriteria.DoesNotContain)
                    {
                        // Example: DoesNotContain 'Smith' with a master source whose author holds
                        // Smith excludes every citation under it, even ones whose own fields lack
                        // the word.
                        if (!CompareText(parameters, comment) && !CompareText(parameters, footnote) && !CompareText(parameters, pageNumber) && !CompareText(parameters, dbSource.Abbreviated) && !_filteredMasterSources.ContainsKey(masterSourceId))
                        {
                            int citationId = dbSource.ID;
                            _filteredSources.Add(citationId);
                        }
                    }
                }
                else
                {
                    // Count expressions keep every citation.
                    int citationId = dbSource.ID;
                    _filteredSources.Add(citationId);
                }
            };
            ((IDbManagersProvider)nextDb).DbCitationManager.FilterAndProcess(processMethod2, null, new object[] { });
            AddPeopleFromFilteredSources();
        }

        private void AddPeopleFromFilteredSources()
        {
            // Same routing as AddPeopleFromFilteredMediaFiles, following citation links instead of
            // media links.
            foreach (int sourceId in _filteredSources)
            {
                IList<IDbSourceLink> sourceLinks = ((IDbManagersProvider)this).DbCitationLinkManager.GetSourceLinks(sourceId);

                if (sourceLinks == null)
                    continue;
                foreach (IDbSourceLink sourceLink in sourceLinks)
                {
                    IDbLinkObject linkObj = sourceLink;
                    int id = linkObj.TableId;
                    int linkId = linkObj.LinkId;
                    if (id == NextDbPersonMetaData.Table.LinkTableID)
                    {
                        _lastFilterFactPerson[linkId] = null;
                    }
                    else if (id == NextDbRelationshipMetaData.Table.LinkTableID)
                    {
                        _filteredRelationship.Add(linkId);
                    }
                    else if (id == NextDbFactMetaData.Table.LinkTableID)
                    {
                        _filteredFact.Add(linkId);
                    }
                }
            }
            AddPeopleFromFilteredFacts();
            AddPeopleFromFilteredRelationships();
        }

        private bool CompareText(PersonFilterParameters parameters, string text)
        {
            // RTF text is stripped to plain text first, so formatting control words cannot match.
            if (StringIsRtf(text))
            {
                text = RtfFormatInfo.StripRtf(text);
            }
            // Null text or a null match string never matches, nor does empty text against a
            // non-empty search.
            if (text == null || parameters.MatchString == null || (text.Equals("") && parameters.MatchString.Length > 0))
            {
                return false;
            }
            // These two expressions ignore the match string and test only whether the text has
            // characters.
            if (parameters.FilterExpression == FilterCriteria.IsEmpty)
            {
                return text == null || text.Length == 0;
            }
            else if (parameters.FilterExpression == FilterCriteria.IsNotEmpty)
            {
                return text != null && text.Length > 0;
            }
            else if (text.Equals("") && parameters.MatchString.Equals(""))
            {
                return true;
            }
            string txt = parameters.MatchString;
            // Commas act as word separators, and runs of spaces are collapsed to one.
            txt = txt.Replace(",", " ");
            while (txt.IndexOf("  ") > -1)
            {
                txt = txt.Replace("  ", " ");
            }
            string[] words = txt.Split(' ');
            int i = 0;
            bool foundMatch = false;
            foreach (string word in words)
            {
                if (!string.IsNullOrEmpty(word))
                {
                    // Each word is matched as a substring, ignoring case under the current
                    // culture. Example: the search 'John, Smith' becomes ['John', 'Smith'], and
                    // the text 'Smithson, Johnny' contains both.
                    if (text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) > -1)
                    {
                        i++;
                    }
                    // FilterMatch.Any stops at the first word found.
                    if (parameters.FilterMatch == FilterMatch.Any && i > 0)
                    {
                        foundMatch = true;
                        break;
                    }
                }
            }
            // i counts the non-empty words found; All compares it with the number of parts the
            // split produced.
            if (!foundMatch && parameters.FilterMatch == FilterMatch.All)
            {
                foundMatch = i == words.Length;
            }
            return foundMatch;
        }

        private static bool StringIsRtf(string s)
        {
            // Looks for an RTF header: an opening brace, \rtf and a digit. Multiline lets the
            // header sit at the start of any line. Example: '{\rtf1\ansi ...' is RTF, 'plain
            // {\rtf1' is not. Null or empty returns false.
            bool isRtf = false;
            if (!string.IsNullOrEmpty(s))
            {
                string regExPatternMatchQuote = @"^{\\rtf[0-9]";
                RegexOptions regExOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;
                // A new Regex is built on every call.
                Regex regExpMatchQuote = new Regex(regExPatternMatchQuote, regExOptions);
                if (regExpMatchQuote.IsMatch(s))
                {
                    isRtf = true;
                }
            }
            return isRtf;
        }

        void IVelbelioDatabaseNext.ResetFilter()
        {
            // Clears the cache, so the next PersonFilterMatch runs its filter again even with
            // equal parameters.
            _lastFilterFactPerson = null;
            _lastFilterFactRelationship = null;
            _lastFilterParameters = null;
        }

        void IVelbelioDatabaseNext.SaveSortedPeople(IEnumerable<PersonID> people, ProgressChangedEventHandler callback, object userState)
        {
            ((IDbManagersProvider)this).DbPersonManager.SaveSortedPeople((people.Select(p => (int)p)), ((progress) =>
            {
                // Each int progress report becomes a ProgressChangedEventArgs with this instance
                // as sender and the caller's userState; a null callback is allowed.
                callback?.Invoke(this, new ProgressChangedEventArgs(progress, userState));
            }));
        }
        #endregion

        void IVelbelioDatabaseNext.SuspendUpdateOperations()
        {
            // Nestable: only the first call, taking the count from 0 to 1, pauses the settings'
            // sync version and latest-sync updates and the dynamic filter updates. Example: two
            // Suspends and one Resume leave it suspended; each Suspend needs a matching Resume.
            if (Interlocked.Increment(ref _updateOperationsSuspendedCount) == 1)
            {
                ((IDbManagersProvider)this).DbSettingsManager.SuspendUpdateSyncVersion();
                ((IDbManagersProvider)this).DbSettingsManager.SuspendUpdateLatestSyncUpdate();
                ((IDbManagersProvider)this).DbDynamicFilterManager.PauseFiltersUpdate();
            }
        }

        void IVelbelioDatabaseNext.ResumeUpdateOperations()
        {
            // Only the call that brings the count back to 0 resumes them; from then on
            // GetLatestChange and GetLatestVersion query the managers again.
            if (Interlocked.Decrement(ref _updateOperationsSuspendedCount) == 0)
            {
                ((IDbManagersProvider)this).DbSettingsManager.ResumeUpdateSyncVersion();
                ((IDbManagersProvider)this).DbSettingsManager.ResumeUpdateLatestSyncUpdate();
                ((IDbManagersProvider)this).DbDynamicFilterManager.ResumeFiltersUpdate();
            }
        }

        #region Transactions, logging, file modes and media

        IDQTransaction IVelbelioDatabaseNext.BeginTransaction()
        {
            // The shorter overloads default to no command boundary, no foreign-key check and no
            // table ID.
            return ((IVelbelioDatabaseNext)this).BeginTransaction(false, false, null);
        }

        IDQTransaction IVelbelioDatabaseNext.BeginTransaction(bool openCommandBoudary)
        {
            return ((IVelbelioDatabaseNext)this).BeginTransaction(openCommandBoudary, false, null);
        }

        IDQTransaction IVelbelioDatabaseNext.BeginTransaction(bool openCommandBoudary, bool checkForeignKeysBeforeCommit, int? tableId)
        {
            // A boundary is opened only when asked for and when TransactionCommandCreator is set;
            // the storage transaction is wrapped either way.
            var boundary = openCommandBoudary ? TransactionCommandCreator?.Invoke() : null;
            return new BoundaryTransaction(_dbStorage.BeginTransaction(checkForeignKeysBeforeCommit, tableId), boundary);
        }

        /// <summary>
        /// A storage transaction that also closes the command boundary opened with it: a commit keeps
        /// the boundary's commands, a rollback drops them.
        /// </summary>
        private sealed class BoundaryTransaction : IDQTransaction
        {
            private readonly IDQTransaction _transaction;
            private readonly ICommandBoundary _boundary;

            public BoundaryTransaction(IDQTransaction transaction, ICommandBoundary boundary)
            {
                _transaction = transaction;
                _boundary = boundary;
            }

            public void Commit()
            {
                // The storage commits first, and the boundary is closed only after the data is
                // saved.
                _transaction.Commit();
                _boundary?.Dispose();
            }

            public void Rollback()
            {
                _transaction.Rollback();
                // Cancel before Dispose, so the boundary's commands are dropped along with the
                // data.
                _boundary?.Cancel();
                _boundary?.Dispose();
            }

            public void Dispose()
            {
                // Disposing without Commit rolls back, so the boundary is dropped too (Cancel does
                // nothing once Commit has closed it).
                _transaction.Dispose();
                _boundary?.Cancel();
                _boundary?.Dispose();
            }
        }

        void IVelbelioDatabaseNext.StartLogging(ILogStream logStream, string extendedInfo)
        {
            // Forwarded to the storage; StopLogging ends it with its own extended info.
            _dbStorage.StartLogging(logStream, extendedInfo);
        }

        void IVelbelioDatabaseNext.StopLogging(string extendedInfo)
        {
            _dbStorage.StopLogging(extendedInfo);
        }

        IDisposable IVelbelioDatabaseNext.EnableWalMode()
        {
            // The caller owns the IDisposable returned by the storage.
            return _dbStorage.EnableWalMode();
        }

        bool IVelbelioDatabaseNext.HasChanged(DateTime since)
        {
            // Strictly later: a change at exactly since returns false. While updates are suspended
            // the cached time is compared.
            return ((IVelbelioDatabaseNext)this).GetLatestChange() > since;
        }

        IMediaConsolidator IVelbelioDatabaseNext.CreateMediaConsolidator()
        {
            // A new consolidator is created on every call, working through this instance.
            return new NextDbMediaConsolidator(this);
        }

        /// <summary>
        /// Makes the thumbnails that image files still lack, on a background thread.
        /// </summary>
        void IVelbelioDatabaseNext.GenerateAllMediaThumbnailsThreaded()
        {
            // The manager is fetched on the calling thread, so any lazy creation happens before
            // the task starts; the method returns without waiting for the task.
            var mediaManager = ((IDbManagersProvider)this).DbMediaFileManager;
            System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var media in mediaManager.GetAll())
                {
                    // Folders, media that already have a thumbnail and files missing on disk are
                    // skipped.
                    if (media.IsFolder || media.Thumbnail != null || !File.Exists(media.FileName))
                        continue;
                    // A result that is not an Image is treated like a failure and skipped.
                    var thumbnail = ImageUtils.CreateThumbnail(media.FileName) as System.Drawing.Image;
                    if (thumbnail == null)
                        continue;
                    media.Thumbnail = thumbnail;
                    // Each media object is saved as soon as its thumbnail is set, one save per
                    // file.
                    media.Save();
                }
            });
        }

        #endregion
    }
}
