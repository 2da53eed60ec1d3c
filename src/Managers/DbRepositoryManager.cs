/*
 * Manages repository records through DbDataManager with the injected repository provider, the
 * repository metadata and NextDbRepository wrappers, and raises RepositorySaved after the base
 * save notification. New repositories are inserted from a named-column dictionary with
 * empty-string defaults, the current UTC time and the sync version. Mapping helpers move address,
 * email, name and phone between IDbRepository, which stores empty strings, and RepositoryData,
 * which uses null for absent values. Reads include a count, all IDs, full enumeration and an
 * asynchronous name-sorted searchable list built on the typed Get and GetCached accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Has all methods that specifically deal with repositories
    /// </summary>
    public class DbRepositoryManager : DbDataManager, IDbRepositoryManager
    {
        /// <summary>
        /// Set once in the constructor and exposed through RepositoryProvider and DataProvider.
        /// </summary>
        private IRepositoryProvider _repositoryProvider;

        /// <summary>
        /// <see cref="IDbRepositoryManager.RepositorySaved"/>
        /// </summary>
        public event EventHandler<DataEventArgs> RepositorySaved;

        /// <summary>
        /// Created in the constructor for this manager type and handed to the base class through
        /// this override.
        /// </summary>
        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        /// <summary>
        /// <param name="nextDB">Reference to the NextDB (usually the database provider)</param>
        /// <param name="repositoryProvider">Data object provider necessary for initialization</param>
        /// <exception cref="ArgumentNullException">The exception will be thrown if repositoryProvider is null</exception>
        /// </summary>
        public DbRepositoryManager(IVelbelioDatabaseNext nextDB, IRepositoryProvider repositoryProvider) : base(nextDB)
        {
            // Assigned before OnProviderSetup is called, so DataProvider already returns it at
            // that point.
            _repositoryProvider = repositoryProvider;
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbRepositoryManager>();
            OnProviderSetup(_repositoryProvider);
        }
        public IRepositoryProvider RepositoryProvider
        {
            get { return _repositoryProvider; }
        }

        #region DbDataManager methods overriding
        protected override IDataObjectProvider DataProvider
        {
            get { return RepositoryProvider; }
        }

        protected override VELBELIO.Data.DB.IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Repository; }
        }

        protected override bool HaveOnSavedToBeCalled
        {
            // True when the base already needs OnSaved or RepositorySaved has subscribers.
            get { return base.HaveOnSavedToBeCalled || RepositorySaved != null; }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The local copy keeps a subscriber removed on another thread from making the delegate
            // null between the check and the call.
            var handler = RepositorySaved;
            if (handler != null)
                handler(this, e);
        }

        protected override VELBELIO.Data.DB.IDbDataObject CreateDbDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Typed factory behind CreateDbDataObject; each call wraps the raw object in a new
        /// NextDbRepository tied to this manager.
        /// </summary>
        protected NextDbRepository CreateDbDataObjectImpl(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return new NextDbRepository(ido, this);
        }

        /// <summary>
        /// Hides the base Get with a typed version; GetSortedByName hands this accessor and
        /// GetCached to the sorted list.
        /// </summary>
        protected new IDbRepository Get(IDataObject ido)
        {
            return (IDbRepository)base.Get(ido);
        }

        /// <summary>
        /// Typed wrapper over the base cache lookup by object ID.
        /// </summary>
        protected new IDbRepository GetCached(int objID)
        {
            return (IDbRepository)base.GetCached(objID);
        }
        #endregion

        /// <summary>
        /// <see cref="IDbRepositoryManager.CreateRepository()"/>
        /// </summary>
        public IDbRepository CreateRepository()
        {
            // Passes null, which the named overload turns into an empty name.
            return CreateRepository(null);
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.CreateRepository(string)"/>
        /// </summary>
        public IDbRepository CreateRepository(string name)
        {
            // Every text column starts as an empty string, including Contact, which neither
            // mapping helper below reads or writes.
            IDictionary<string, object> rowFields = new Dictionary<string, object>();
            var now = DateTimeProvider.Instance.CurrentUTC;
            rowFields["Name"] = name ?? string.Empty;
            rowFields["Contact"] = "";
            rowFields["Address"] = "";
            rowFields["Phone"] = "";
            rowFields["Email"] = "";
            // CreateDate and UpdateDate share one UTC reading.
            rowFields["CreateDate"] = now;
            rowFields["UpdateDate"] = now;
            rowFields["SyncVersion"] = NextDB.SyncVersionManager.Version;
            rowFields["UID"] = "";

            return InsertNewDataObject<IDbRepository>(rowFields);
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.GetObject"/>
        /// </summary>
        public IDbRepository Get(int id)
        {
            return (IDbRepository)GetDataObject(id);
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.InsertObject"/>
        /// </summary>
        public IDbRepository InsertObject(object[] data)
        {
            return (IDbRepository)InsertDataObject(data);
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.SaveObject"/>
        /// </summary>
        public bool SaveObject(IDbRepository dbDO)
        {
            return SaveDataObject(dbDO);
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.RemoveObject"/>
        /// </summary>
        public bool RemoveObject(IDbRepository dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.InitializeDbRepositoryWithRepositoryData(IDbRepository, RepositoryData)"/>
        /// </summary>
        public void InitializeDbRepositoryWithRepositoryData(IDbRepository dest, RepositoryData src)
        {
            // Null fields in the data become empty strings, and the record is then saved at once.
            dest.Address = src.Address ?? string.Empty;
            dest.Email = src.Email ?? string.Empty;
            dest.Name = src.Name ?? string.Empty;
            dest.Phone = src.Phone ?? string.Empty;
            dest.Save(); 
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.InitializeRepositoryDataWithDbRepository"/>
        /// </summary>
        public static void InitializeRepositoryDataWithDbRepository(RepositoryData dest, IDbRepository src)
        {
            // The reverse direction turns empty stored strings back into null, so a record created
            // with defaults maps to all-null data, which RepositoryDataIsEmpty then reports as
            // empty.
            dest.Address = string.IsNullOrEmpty(src.Address) ? null : src.Address;
            dest.Email = string.IsNullOrEmpty(src.Email) ? null : src.Email;
            dest.Name = string.IsNullOrEmpty(src.Name) ? null : src.Name;
            dest.Phone = string.IsNullOrEmpty(src.Phone) ? null : src.Phone;
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.RepositoryDataIsEmpty"/>
        /// </summary>
        public static bool RepositoryDataIsEmpty(RepositoryData data)
        {
            // Null data counts as empty; otherwise the data is empty only when address, email,
            // name and phone are all null or empty.
            if (data == null)
                return true;
            else
                return string.IsNullOrEmpty(data.Address) && string.IsNullOrEmpty(data.Email) &&
                       string.IsNullOrEmpty(data.Name) && string.IsNullOrEmpty(data.Phone);
        }

        public int RepositoryCount
        {
            // Asks the provider on each read and casts its count down to int.
            get { return (int)_repositoryProvider.GetCount(); }
        }

        public Task<IDbUpdatableRepositorySortedList> GetSortedByName(bool isAscending = true)
        {
            // A single sort key on the Name column, ascending unless isAscending is false.
            SortDescriptor sd = new SortDescriptor("Name", isAscending);

            // The factory builds the searchable list from the sort data provider, the typed Get
            // and GetCached accessors and the base exception notifyee.
            return GetSearchableSortedList<DbSearchableRepositorySortedList, IDbRepository>(new SortDescriptor[]
                                               {
                                                   sd
                                               },
                                           sdp => new DbSearchableRepositorySortedList(sdp, new AccessorsDbObjectProvider<IDbRepository>(Get, GetCached),
                                                                                       GetExceptionNotifyee()))
                .ContinueWith(t =>
                {
                    // A faulted task rethrows its first inner exception, so callers see the
                    // original error instead of an AggregateException; otherwise the result is
                    // cast to the updatable list interface.
                    if (t.Status == TaskStatus.Faulted)
                        throw t.Exception.InnerException;

                    return ((IDbUpdatableRepositorySortedList)t.Result);
                });
        }

        /// <summary>
        /// <see cref="IDbRepositoryManager.EnumerateAllObjects"/>
        /// </summary>
        public IEnumerable<IDbRepository> EnumerateAllObjects()
        {
            // Wraps the provider's raw enumeration, with Get<IDbRepository> converting each raw
            // object.
            return new DbObjectsEnumerable<IDbRepository>(DataProvider.EnumerateAllObjects(),
                                                          Get<IDbRepository>);
        }

        public IList<IDbRepository> GetAll()
        {
            return GetAll<IDbRepository>();
        }

        public IList<int> GetAllIDs()
        {
            try
            {
                // Provider IDs are cast down to int; if data is unavailable, the exception goes to
                // HandleException and an empty list is returned.
                return RepositoryProvider.GetAllIDs().Select(c => (int) c).ToList();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                return new List<int>();
            }
        }
    }
}
