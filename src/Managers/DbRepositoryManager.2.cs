/*
 * Manages repository records. It wraps provider objects as NextDbRepository, raises
 * RepositorySaved after the base save handling, and creates new records with non-null defaults.
 * Two mapping methods translate between RepositoryData, where missing text is null, and the
 * database object, where missing text is stored as an empty string. RepositoryDataIsEmpty uses the
 * same null-or-empty test. GetSortedByName builds a sorted list asynchronously, and its item
 * provider resolves repositories through the protected Get and GetCached accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;

using TaldaTor.Shared.Interfaces;

using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbRepositoryManager : DbDataManager, IDbRepositoryManager
    {
        private IRepositoryProvider _repositoryProvider;

        public event EventHandler<DataEventArgs> RepositorySaved;

        public DbRepositoryManager(IVelbelioDatabaseNext nextDB, IRepositoryProvider repositoryProvider) : base(nextDB)
        {
            _repositoryProvider = repositoryProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return RepositoryProvider; }
        }

        public IRepositoryProvider RepositoryProvider
        {
            get { return _repositoryProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Repository; }
        }

        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                // OnSaved is needed if the base class wants it or RepositorySaved has a
                // subscriber.
                return (base.HaveOnSavedToBeCalled || (RepositorySaved != null));
            }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);

            // Takes a local copy of the delegate so it cannot become null between the check and
            // the call.
            var save = RepositorySaved;

            if (save != null)
            {
                save(this, e);
            }
        }
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        protected NextDbRepository CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbRepository(ido, this);
        }

        /// <summary>
        /// Typed wrappers over the base accessors. GetSortedByName passes them as delegates to the
        /// sorted list's object provider.
        /// </summary>
        protected IDbRepository Get(IDataObject ido)
        {
            return (IDbRepository)base.Get(ido);
        }

        protected IDbRepository GetCached(int objID)
        {
            return (IDbRepository)base.GetCached(objID);
        }

        #region IDbRepositoryManager Members

        public IDbRepository CreateRepository()
        {
            // Every column gets a value: empty strings for the text fields and the current UTC
            // time for both dates.
            IDictionary<string, object> initialValues = new Dictionary<string, object>();

            // Set default values instead of null till next DB  can handle null values.
            initialValues["Name"] = "";
            initialValues["Contact"] = "";
            initialValues["Address"] = "";
            initialValues["Phone"] = "";
            initialValues["Email"] = "";
            initialValues["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
            initialValues["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
            initialValues["UID"] = "";

            return InsertNewDataObject<IDbRepository>(initialValues);
        }

        public IDbRepository Get(int id)
        {
            return (IDbRepository)base.GetDataObject(id);
        }

        public IDbRepository InsertObject(object[] data)
        {
            return (IDbRepository)base.InsertDataObject(data);
        }

        public bool SaveObject(IDbRepository dbDO)
        {
            return base.SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbRepository dbDO)
        {
            return base.RemoveDataObject(dbDO);
        }

        /// <summary>
        /// Null fields in src become empty strings before dest is saved. Contact is not part of
        /// RepositoryData's mapping here and keeps its current value.
        /// </summary>
        public void InitializeDbRepositoryWithRepositoryData(IDbRepository dest, RepositoryData src)
        {
            dest.Address = src.Address ?? "";
            dest.Email = src.Email ?? "";
            dest.Name = src.Name ?? "";
            dest.Phone = src.Phone ?? "";

            dest.Save();
        }

        /// <summary>
        /// Inverse of the method above: empty database strings become null (Phone "" gives null,
        /// "x" stays "x"). It only fills dest and saves nothing.
        /// </summary>
        public static void InitializeRepositoryDataWithDbRepository(RepositoryData dest, IDbRepository src)
        {
            dest.Address = String.IsNullOrEmpty(src.Address) ? null : src.Address;
            dest.Email = String.IsNullOrEmpty(src.Email) ? null : src.Email;
            dest.Name = String.IsNullOrEmpty(src.Name) ? null : src.Name;
            dest.Phone = String.IsNullOrEmpty(src.Phone) ? null : src.Phone;
        }

        /// <summary>
        /// A null object counts as empty. Otherwise the data is empty only when Address, Email,
        /// Name and Phone are all null or empty.
        /// </summary>
        public static bool RepositoryDataIsEmpty(RepositoryData data)
        {
            if (data == null)
            {
                return true;
            }
            return (String.IsNullOrEmpty(data.Address) && String.IsNullOrEmpty(data.Email)
                && String.IsNullOrEmpty(data.Name) && String.IsNullOrEmpty(data.Phone));
        }

        public int RepositoryCount
        {
            // Takes the provider's count and narrows it to int.
            get { return (int)_repositoryProvider.GetCount(); }
        }

        public System.Threading.Tasks.Task<VELBELIO.Data.NextDB.Sort.IDbUpdatableRepositorySortedList> GetSortedByName(bool isAscending = true)
        {
            // Sorts on Name, ascending unless isAscending is false.
            SortDescriptor nameAsc = new SortDescriptor("Name", isAscending);
            return GetSearchableSortedList<NextDB.Sort.DbSearchableRepositorySortedList, IDbRepository>(
                new SortDescriptor[] { nameAsc },
                sdp => new NextDB.Sort.DbSearchableRepositorySortedList(sdp, new NextDB.Sort.AccessorsDbObjectProvider<IDbRepository>(Get, GetCached))).
                ContinueWith(t => 
                    {
                        // When the sort task faults, its first inner exception is rethrown instead
                        // of the AggregateException wrapper, so awaiting callers see the original
                        // exception type. Otherwise the result is cast to the updatable list
                        // interface.
                        if (t.Status == System.Threading.Tasks.TaskStatus.Faulted)
                        {
                            throw t.Exception.InnerException;
                        }
                        return (VELBELIO.Data.NextDB.Sort.IDbUpdatableRepositorySortedList)t.Result;
                    });
        }

        public IEnumerable<IDbRepository> EnumerateAllObjects()
        {
            // Turns raw objects into repositories through Get as the caller iterates.
            return new DbObjectsEnumerable<IDbRepository>(DataProvider.EnumerateAllObjects(false), Get<IDbRepository>);
        }

        public IList<IDbRepository> GetAll()
        {
            return GetAll<IDbRepository>();
        }

        public IList<int> GetAllIDs()
        {
            try
            {
                // IDs are narrowed to int. If the provider reports DataIsNotAvailableException, an
                // empty list is returned instead of an exception.
                return RepositoryProvider.GetAllIDs().Select(c => (int)c).ToList();
            }
            catch (DataObjectProvider.DataIsNotAvailableException)
            {
                return new List<int>();
            }
        }
        #endregion
    }
}
