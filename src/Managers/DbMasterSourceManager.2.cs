/*
 * Manages master source records over DbDataManager, adding typed access, field copying in both
 * directions between IDbMasterSource and MasterSourceData, and a title-sorted searchable list.
 * Going into the database, null text becomes an empty string, and coming back out, an empty string
 * becomes null. Save notifications pass through the base handling first and then reach SourceSaved
 * subscribers. Counts and ID lists come from the provider and are narrowed to int.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using VELBELIO.Sources;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbMasterSourceManager : DbDataManager, IDbMasterSourceManager, IExtendedDbMasterSourceManager
    {
        public event System.EventHandler<DataEventArgs> SourceSaved;

        private readonly IMasterSourceProvider _masterSourceProvider;

        public DbMasterSourceManager(IVelbelioDatabaseNext nextDB, IMasterSourceProvider masterSourceProvider)
            : base(nextDB)
        {
            _masterSourceProvider = masterSourceProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return MasterSourceProvider; }
        }

        public IMasterSourceProvider MasterSourceProvider
        {
            get { return _masterSourceProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return VELBELIO.Data.NextDB.NextDbUtil.MasterSource; }
        }

        /// <summary>
        /// Subscribing to SourceSaved by itself is enough to make the base call OnSaved, even when
        /// the base would not otherwise need it.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled
        {
            get { return base.HaveOnSavedToBeCalled || SourceSaved != null; }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The delegate is copied to a local before the null check so that an unsubscribe on
            // another thread cannot null it between the check and the call.
            var handler = SourceSaved;
            if (handler != null) handler(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private VELBELIO.Data.NextDB.Objects.NextDbMasterSource CreateDbDataObjectImpl(IDataObject ido)
        {
            return new VELBELIO.Data.NextDB.Objects.NextDbMasterSource(ido, this);
        }

        /// <summary>
        /// These typed versions hide the base Get and GetCached; GetSortedByTitle uses them as its
        /// object accessors.
        /// </summary>
        protected new IDbMasterSource Get(IDataObject ido)
        {
            return (IDbMasterSource)base.Get(ido);
        }

        protected new IDbMasterSource GetCached(int objID)
        {
            return (IDbMasterSource)base.GetCached(objID);
        }

        public IDbMasterSource Get(int id)
        {
            return (IDbMasterSource)GetDataObject(id);
        }

        public IDbMasterSource InsertObject(object[] data)
        {
            return (IDbMasterSource)InsertDataObject(data);
        }

        public bool SaveObject(IDbMasterSource dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbMasterSource dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public int MasterSourceCount
        {
            get
            {
                // The provider's count is narrowed to int with a plain cast.
                return (int)_masterSourceProvider.GetCount();
            }
        }

        public IDbMasterSource CreateMasterSource()
        {
            // Values are keyed by column name, so only these five fields are set here and the
            // remaining ones are left to InsertNewDataObject.
            var dict = new Dictionary<string, object>();

            dict["Title"] = "";
            dict["SourceType"] = 0;
            dict["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
            dict["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
            dict["UID"] = "";

            return InsertNewDataObject<IDbMasterSource>(dict);
        }

        public void InitializeDbMasterSourceWithMasterSourceData(IDbMasterSource dest, MasterSourceData src)
        {
            // An invalid PID becomes an empty string, null text becomes empty, and a missing
            // RepositoryID becomes 0; the final Save writes the object, so callers need no
            // separate save.
            dest.PID = src.PID.IsValid ? src.PID.ToString() : string.Empty;
            dest.Author = src.Author ?? string.Empty;
            dest.CallNumber = src.CallNumber ?? string.Empty;
            dest.Comments = src.Comment ?? string.Empty;
            dest.PublishDate = src.PublishDate ?? string.Empty;
            dest.PublisherLocation = src.PublisherLocation ?? string.Empty;
            dest.PublisherName = src.PublisherName ?? string.Empty;
            dest.RepositoryID = !src.RepositoryID.HasValue ? 0 : (int)src.RepositoryID.Value;
            dest.Title = src.Title ?? string.Empty;
            dest.Save();
        }

        public static void InitializeMasterSourceDataWithDbMasterSource(MasterSourceData dest, IDbMasterSource src)
        {
            // This is the reverse mapping: an empty PID gives SourceID 0 and empty strings become
            // null, so a null Author stored as "" comes back as null. RepositoryID is cast
            // unchanged, with 0 included.
            dest.PID = (!string.IsNullOrEmpty(src.PID)
                            ? (SourceID)src.PID
                            : (SourceID)0);
            dest.Author = string.IsNullOrEmpty(src.Author) ? null : src.Author;
            dest.CallNumber = string.IsNullOrEmpty(src.CallNumber) ? null : src.CallNumber;
            dest.Comment = string.IsNullOrEmpty(src.Comments) ? null : src.Comments;
            dest.PublishDate = string.IsNullOrEmpty(src.PublishDate) ? null : src.PublishDate;
            dest.PublisherLocation = string.IsNullOrEmpty(src.PublisherLocation) ? null : src.PublisherLocation;
            dest.PublisherName = string.IsNullOrEmpty(src.PublisherName) ? null : src.PublisherName;
            dest.RepositoryID = (RepositoryID)src.RepositoryID;
            dest.Title = string.IsNullOrEmpty(src.Title) ? null : src.Title;
        }

        public IList<IDbMasterSource> AssociatedMasterSources(IDbRepository repository)
        {
            // Matches the master sources whose RepositoryID column equals the given repository's
            // ID.
            return this.GetObjectsByFilter<IDbMasterSource>("RepositoryID = ?", repository.ID);
        }

        public IList<int> GetObjectIDsWhichContainsMedia(int mediaFileID)
        {
            IList<int> ownerIDs = null;
            try
            {
                // Owners are found through the media file manager, and this table's link table ID
                // selects the master source links; an ArgumentException is passed on to the
                // caller.
                ownerIDs = ((IDbManagersProvider)NextDB).DbMediaFileManager.GetLinkTableObjectIDsWhichContainsMedia(mediaFileID, MetaData.Table.LinkTableID);
            }
            catch (System.ArgumentException)
            {
                throw;
            }

            return ownerIDs;
        }

        public IList<int> GetAssociatedSourceObjectIDsWhichContainsMedia(int mediaFileID)
        {
            IList<int> retList = null;

            // The provider's IDs are narrowed to int; when the provider returns null, this method
            // also returns null rather than an empty list.
            var dbIDs = _masterSourceProvider.GetAssociatedSourceObjectIDsWhichContainsMedia(mediaFileID);
            if (dbIDs != null)
            {
                retList = dbIDs.Select(l => (int)l).ToList();
            }

            return retList;
        }

        public Task<IDbUpdatableMasterSourceSortedList> GetSortedByTitle(FormatInfo formatter, bool isAscending = true)
        {
            // Sorts on Title through FORMAT_SOURCE_TITLE with the given formatter; the two extra
            // queries fetch the name and the address of the first repository linked to each row.
            var sd = new SortDescriptor("Title", isAscending, "FORMAT_SOURCE_TITLE", formatter,
                new[]
                {
                    new SortDescriptor.ExtraQueryInfo("SELECT Repository.Name FROM Repository WHERE MasterSource.RepositoryID = Repository.ID LIMIT 1",
                        ((IDbManagersProvider)NextDB).DbRepositoryManager.RepositoryProvider),

                    new SortDescriptor.ExtraQueryInfo("SELECT Repository.Address FROM Repository WHERE MasterSource.RepositoryID = Repository.ID LIMIT 1",
                        ((IDbManagersProvider)NextDB).DbRepositoryManager.RepositoryProvider)
                });

            // The factory builds the list with accessors that turn raw data objects and cached IDs
            // into typed master sources.
            return GetSearchableSortedList<DbSearchableMasterSourceSortedList, IDbMasterSource>(new[] { sd },
                sdp => new DbSearchableMasterSourceSortedList(sdp, new AccessorsDbObjectProvider<IDbMasterSource>(
                    (dataObject) => Get(dataObject),
                    (objectId) => GetCached(objectId))))
                    .ContinueWith((t) =>
                    {
                        // A faulted load throws its first inner exception, so the returned task
                        // faults with that exception rather than a nested AggregateException;
                        // otherwise the result is cast with as, which gives null if the list does
                        // not implement the interface.
                        if (t.Status == TaskStatus.Faulted)
                        {
                            throw t.Exception.InnerException;
                        }
                        return t.Result as IDbUpdatableMasterSourceSortedList;
                    });
        }

        public IEnumerable<IDbMasterSource> EnumerateAllObjects()
        {
            return new Utils.DbObjectsEnumerable<IDbMasterSource>(
                DataProvider.EnumerateAllObjects(false),
                Get<IDbMasterSource>
            );
        }

        public void FilterAndProcess(System.Action<IDbMasterSource> action, string sqlFilter, params object[] parameters)
        {
            // Passes straight to the base generic method, with IDbMasterSource as the element
            // type.
            this.FilterAndProcess<IDbMasterSource>(action, sqlFilter, parameters);
        }

        public IList<IDbMasterSource> GetAll()
        {
            return this.GetAll<IDbMasterSource>();
        }

        public IList<int> GetAllIDs()
        {
            try
            {
                // When the provider throws DataIsNotAvailableException, the caller gets an empty
                // list instead of an error.
                return MasterSourceProvider.GetAllIDs().Select(c => (int)c).ToList();
            }
            catch (DataIsNotAvailableException)
            {
                return new List<int>();
            }
        }

        public int GetCountWithSourceTypeFilter(params SourceType[] excludeList)
        {
            string filter = null;

            // Excluded types are joined as their int values, e.g. two types with values 2 and 5
            // give "SourceType NOT IN (2,5)"; with no arguments the filter is passed on as null.
            if (excludeList.Length > 0)
            {
                filter = "SourceType NOT IN (" + string.Join(",", excludeList.Cast<int>().ToArray()) + ")";
            }

            return (int)GetNumberOfObjectsByFilter(filter);
        }

        public IList<System.Tuple<int, string>> GetMasterSourceInfoForSpellCheck()
        {
            // Each provider pair keeps its string and has its first item narrowed to int.
            return _masterSourceProvider.GetMasterSourceInfoForSpellCheck().Select(x => new System.Tuple<int, string>((int)x.Item1, x.Item2)).ToList();
        }
    }
}
