/*
 * Manages master source records through a master source provider, built on the shared
 * DbDataManager base. It covers CRUD and creation with default values, and converts in both
 * directions between database objects and MasterSourceData. It also offers queries by repository,
 * media file and source type, plus a query for spell checking. GetSortedByTitle builds an
 * asynchronous, searchable list sorted by title that also carries the linked repository's name and
 * address. Saves raise SourceSaved. Several provider queries catch DataIsNotAvailableException,
 * pass it to HandleException and return an empty list.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Sources;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Shared;
using IDataObject = VELBELIO.Data.DF.DataObjects.IDataObject;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbMasterSourceManager : DbDataManager, IDbMasterSourceManager, IExtendedDbMasterSourceManager
    {
        private readonly IMasterSourceProvider _masterSourceProvider;
        public event EventHandler<DataEventArgs> SourceSaved;
        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        public DbMasterSourceManager(IVelbelioDatabaseNext nextDB, IMasterSourceProvider masterSourceProvider)
            : base(nextDB)
        {
            _masterSourceProvider = masterSourceProvider;
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbMasterSourceManager>();
            OnProviderSetup(_masterSourceProvider);
        }

        protected override IDataObjectProvider DataProvider { get { return MasterSourceProvider; } }
        public IMasterSourceProvider MasterSourceProvider { get { return _masterSourceProvider; } }

        protected override IDbDataObjectMetaData MetaData { get { return NextDbUtil.MasterSource; } }

        /// <summary>
        /// Save notification is reported as needed when the base needs it or when anyone subscribes
        /// to SourceSaved, so a subscriber alone is enough to turn it on.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled { get { return base.HaveOnSavedToBeCalled || SourceSaved != null; } }



        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The handler is copied into a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate to invoke.
            EventHandler<DataEventArgs> handler = SourceSaved;
            if (handler != null) handler(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbMasterSource CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbMasterSource(ido, this);
        }

        /// <summary>
        /// Typed wrappers that hide the base Get and GetCached; GetSortedByTitle passes them as the
        /// accessor pair for the sorted list.
        /// </summary>
        protected new IDbMasterSource Get(IDataObject ido)
        {
            return (IDbMasterSource)base.Get(ido);
        }
        protected new IDbMasterSource GetCached(int objID)
        {
            return (IDbMasterSource)base.GetCached(objID);
        }


        public Task<IDbUpdatableMasterSourceSortedList> GetSortedByTitle(FormatInfo formatter,
                                                                         bool isAscending = true)
        {
            // Uses a single descriptor on Title, which sorts descending when isAscending is false.
            // Its two extra subqueries fetch the linked repository's name and address, with LIMIT
            // 1 returning at most one row each. Each subquery declares the repository provider it
            // reads from.
            var sortDescriptors = new[]
                                  {
                                      new SortDescriptor(propertyName: "Title",
                                                         isAscending: isAscending,
                                                         firstTitle: "FORMAT_SOURCE_TITLE",
                                                         formatter: formatter,
                                                         extras: new[]
                                                                 {
                                                                     new SortDescriptor.ExtraQueryInfo(
                                                                         "SELECT Repository.Name FROM Repository WHERE MasterSource.RepositoryID = Repository.ID LIMIT 1",
                                                                         new IDataObjectProvider[] { NextDB.DbRepositoryManager.RepositoryProvider }),
                                                                     new SortDescriptor.ExtraQueryInfo(
                                                                         "SELECT Repository.Address FROM Repository WHERE MasterSource.RepositoryID = Repository.ID LIMIT 1",
                                                                         new IDataObjectProvider[] { NextDB.DbRepositoryManager.RepositoryProvider })
                                                                 })
                                  };

            // The factory lambda receives the prepared sort data and builds the list around the
            // typed accessors and the manager's exception notifyee.
            Task<DbSearchableMasterSourceSortedList> listActual =
                GetSearchableSortedList<DbSearchableMasterSourceSortedList, IDbMasterSource>(sortDescriptors,
                                        (sdp) =>
                                        new DbSearchableMasterSourceSortedList(sdp,
                                                                               new AccessorsDbObjectProvider
                                                                                       <IDbMasterSource>(Get, GetCached),
                                                                               GetExceptionNotifyee()));

            // A faulted build is rethrown as its first inner exception, so awaiting the returned
            // task surfaces that exception rather than a nested AggregateException; otherwise the
            // built list is returned.
            Task<IDbUpdatableMasterSourceSortedList> finalTask =
                listActual.ContinueWith<IDbUpdatableMasterSourceSortedList>(t =>
                                                                            {
                                                                                if (t.Status ==
                                                                                    TaskStatus.Faulted)
                                                                                {
                                                                                    throw t.Exception.InnerException;
                                                                                }
                                                                                return t.Result;
                                                                            });
            return finalTask;
        }

        #region Source CRUD

        public new IDbMasterSource Get(int id)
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

        #endregion

        #region ISourceManager Members

        public int MasterSourceCount
        {
            // The provider's count is narrowed to int.
            get { return (int)_masterSourceProvider.GetCount(false); }
        }

        public IDbMasterSource CreateMasterSource()
        {
            return CreateMasterSource(null);
        }
        public IDbMasterSource CreateMasterSource(string title)
        {
            // Null title becomes an empty string and SourceType starts at 0. CreateDate and
            // UpdateDate share one timestamp, SyncVersion comes from the sync version manager and
            // UID starts empty.
            IDictionary<string, object> initialValues = new Dictionary<string, object>();

            DateTime now = DateTimeProvider.Instance.CurrentUTC;
            initialValues["Title"] = title ?? string.Empty;
            initialValues["SourceType"] = 0;
            initialValues["CreateDate"] = now;
            initialValues["UpdateDate"] = now;
            initialValues["SyncVersion"] = NextDB.SyncVersionManager.Version;
            initialValues["UID"] = string.Empty;

            return InsertNewDataObject<IDbMasterSource>(initialValues);
        }

        /// <summary>
        /// Copies caller data into the database object, turning null strings into empty strings. An
        /// invalid PID becomes an empty string and a missing RepositoryID becomes 0. The object is
        /// then saved at once, so callers need not call Save themselves.
        /// </summary>
        public void InitializeDbMasterSourceWithMasterSourceData(IDbMasterSource dest, MasterSourceData src)
        {
            dest.PID = src.PID.IsValid ? src.PID.ToString() : string.Empty;
            dest.Author = src.Author ?? string.Empty;
            dest.CallNumber = src.CallNumber ?? string.Empty;
            dest.Comments = src.Comment ?? string.Empty;
            dest.PublishDate = src.PublishDate ?? string.Empty;
            dest.PublisherLocation = src.PublisherLocation ?? string.Empty;
            dest.PublisherName = src.PublisherName ?? string.Empty;
            dest.RepositoryID = src.RepositoryID.HasValue ? (int)src.RepositoryID.Value : 0;
            dest.Title = src.Title ?? string.Empty;

            dest.Save();
        }

        /// <summary>
        /// Reverse of the method above: empty strings turn back into null, an empty PID becomes
        /// SourceID 0 and RepositoryID is cast directly. An Author of null is stored as "" and
        /// comes back here as null.
        /// </summary>
        public static void InitializeMasterSourceDataWithDbMasterSource(MasterSourceData dest, IDbMasterSource src)
        {
            dest.PID = !string.IsNullOrEmpty(src.PID) ? (SourceID)src.PID : (SourceID)0;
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
            // Selects sources whose RepositoryID equals the given repository's ID, so repository
            // must not be null.
            return GetObjectsByFilter<IDbMasterSource>("RepositoryID = ?", repository.ID);
        }

        public IList<int> GetObjectIDsWhichContainsMedia(int mediaFileID)
        {
            IList<int> value = null;
            try
            {
                // The lookup is done by the media file manager, scoped to this table's link table
                // ID.
                var objectIds = NextDB.DbMediaFileManager.GetLinkTableObjectIDsWhichContainsMedia(mediaFileID, MetaData.Table.LinkTableID);
                value = objectIds;
            }
            catch (ArgumentException)
            {
                throw;
            }
            return value;
        }

        public IList<int> GetAssociatedSourceObjectIDsWhichContainsMedia(int mediaFileID)
        {
            IList<int> value = null;
            // The provider returns long IDs, which are narrowed to int. A null provider result
            // stays null rather than becoming an empty list.
            IList<long> idList = _masterSourceProvider.GetAssociatedSourceObjectIDsWhichContainsMedia(mediaFileID);
            if (idList != null)
            {
                value = idList.Select(l => (int)l).ToList();
            }
            return value;
        }

        public IList<IDbMasterSource> GetAll()
        {
            return GetAll<IDbMasterSource>();
        }


        public IList<int> GetAllIDs()
        {
            try
            {
                // IDs are narrowed to int; when the data is unavailable the error goes to
                // HandleException and an empty list is returned.
                return MasterSourceProvider.GetAllIDs().Select(c => (int)c).ToList();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                return new List<int>();
            }
        }

        public IEnumerable<IDbMasterSource> EnumerateAllObjects()
        {
            // Wraps the provider's raw enumeration lazily, turning each raw object into an
            // IDbMasterSource through Get.
            return new DbObjectsEnumerable<IDbMasterSource>(DataProvider.EnumerateAllObjects(false, null), Get<IDbMasterSource>);
        }



        public void FilterAndProcess(Action<IDbMasterSource> action, string sqlFilter, params object[] parameters)
        {
            // Forwards to the base generic version; sqlFilter uses the same ? placeholders as the
            // other filters here, filled from parameters.
            FilterAndProcess<IDbMasterSource>(action, sqlFilter, parameters);
        }

        public int GetCountWithSourceTypeFilter(params SourceType[] excludeList)
        {
            string filter = null;
            // With no excluded types the filter stays null and goes to the count as is. Excluding
            // two types whose values are 2 and 5 gives "SourceType NOT IN (2,5)", with the enum
            // values written straight into the SQL text.
            if (excludeList.Length != 0)
            {
                var excludedValues = excludeList.Cast<int>().ToArray();
                filter = "SourceType NOT IN (" + String.Join(",", excludedValues) + ")";
            }
            return (int)GetNumberOfObjectsByFilter(filter);
        }

        public IList<Tuple<int, string>> GetMasterSourceInfoForSpellCheck()
        {
            IList<Tuple<int, string>> value = null;
            try
            {
                // Each pair holds a source ID narrowed to int and its text. When the data is
                // unavailable an empty list is returned after HandleException.
                value = _masterSourceProvider.GetMasterSourceInfoForSpellCheck().Select(x => new Tuple<int, string>((int)x.Item1, x.Item2)).ToList();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                value = new List<Tuple<int, string>>();
            }
            return value;
        }
        #endregion
    }
}
