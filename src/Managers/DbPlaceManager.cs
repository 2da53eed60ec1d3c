using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manages place records. While an import runs, it also keeps an in-memory name index so places
    /// created during the import can be found by name.
    /// </summary>
    public class DbPlaceManager : DbDataManager, IDbPlaceManager, IDbPlaceManagerForReports, IExtendedDbPlaceManager
    {
        IPlaceProvider _placeProvider;
        /// <summary>
        /// Not null only between OnBeginImporting and OnEndImporting. The key is the decoded place
        /// text, or the PlaceName string when Text is null. A later place with the same key
        /// replaces the earlier entry.
        /// </summary>
        private IDictionary<string, IDbPlace> _importCreatedPlaces;

        public event EventHandler<DataEventArgs> PlaceSaved;

        public DbPlaceManager(IVelbelioDatabaseNext nextDB, IPlaceProvider placeProvider) : base(nextDB)
        {
            _placeProvider = placeProvider;

            HistoryCommandDescriptionBuilder = ((Commands.IVelbelioHistoryCommandDescBuilderFactory)nextDB).CreateBuilderForManager<DbPlaceManager>();

            OnProviderSetup(_placeProvider);
        }

        protected override Commands.IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        protected override IDataObjectProvider DataProvider => PlaceProvider;

        public int PlaceCount
        {
            get
            {
                return (int)_placeProvider.GetCount();
            }
        }
        public IPlaceProvider PlaceProvider => _placeProvider;
        protected override IDbDataObjectMetaData MetaData => NextDbUtil.Place;

        /// <summary>
        /// Save notifications are built only when the base class needs them or PlaceSaved has a
        /// subscriber.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled => base.HaveOnSavedToBeCalled || (PlaceSaved != null);
        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            PlaceSaved?.Invoke(this, e);
        }

        protected override IDictionary<string, object> ConvertDataToInitialValues(IEnumerable<object> data)
        {
            IDictionary<string, object> d = base.ConvertDataToInitialValues(data); 

            // providers currently does not handle those values correctly, so we need to manually set it in this type
            DateTime? createDate = null;
            if (!d.TryGetValue("CreateDate", out var createDateValue) || createDateValue == null)
            {
                d["CreateDate"] = createDate = DateTimeProvider.Instance.CurrentUTC;
            }

            if (!d.TryGetValue("UpdateDate", out var updateDateValue) || updateDateValue == null)
            {
                // When CreateDate was filled just above, UpdateDate reuses that time so both
                // match. Otherwise the clock is read again.
                d["UpdateDate"] = createDate ?? DateTimeProvider.Instance.CurrentUTC;
            }

            if (!d.TryGetValue("SyncVersion", out var syncVersionValue) || syncVersionValue == null)
            {
                // A missing sync version takes the current version from the sync version manager.
                d["SyncVersion"] = (NextDB as IDbManagersProvider).SyncVersionManager.Version;
            }
            return d;
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }
        private NextDbPlace CreateDbDataObjectImpl(IDataObject ido)
        {
            var place = new NextDbPlace(ido, this);
            // During an import every place object built here is indexed by name so GetPlace can
            // find it. Names that do not decode are not indexed.
            if (_importCreatedPlaces != null)
            {
                var placeName = ((IDbPlace) place).Name.DecodePlaceName();
                if (placeName != null)
                {
                    string key = placeName.Text ?? placeName.ToString();
                    _importCreatedPlaces[key] = (IDbPlace) place;
                }
            }
            return place;
        }

        /// <summary>
        /// Does not look for an existing place with this name; the string overload does.
        /// </summary>
        public IDbPlace CreatePlace(PlaceName name)
        {
            // Set this initial values first, otherwise place won't be changed after Save
            IDictionary<string, object> initialValues = new Dictionary<string, object>();
            var currentDateTimeUTC = DateTimeProvider.Instance.CurrentUTC;
            initialValues["Name"] = name.EncodePlaceName();
            initialValues["DisplayName"] = "";
            initialValues["CreateDate"] = currentDateTimeUTC;
            initialValues["UpdateDate"] = currentDateTimeUTC;
            initialValues["SyncVersion"] = (NextDB as IDbManagersProvider).SyncVersionManager.Version;
            initialValues["UID"] = "";

            return InsertNewDataObject<IDbPlace>(initialValues);
        }
        /// <summary>
        /// Returns the place stored under this exact name, or creates and saves a new one. The
        /// caller's string is then assigned to Name, so that string is what gets stored, not the
        /// re-encoded PlaceName.
        /// </summary>
        public IDbPlace CreatePlace(string name)
        {
            IDbPlace place = GetPlace(name);
            if (place == null)
            {
                place = CreatePlace(name.DecodePlaceName());
                place.Name = name;
                place.Save();
            }
            return place;
        }

        /// <summary>
        /// Finds place by its ID.
        /// </summary>
        /// <param name="id">Place ID.</param>
        /// <returns>IDbPlace or null if there is no place with this ID.</returns>
        public IDbPlace Get(Int32 id)
        {
            return (IDbPlace)GetDataObject(id);
        }

        /// <summary>
        /// Inserts object to database.
        /// </summary>
        /// <param name="data"> An array  </param>
        /// <returns> Inserted object</returns>
        public IDbPlace InsertObject(object[] data)
        {
            return (IDbPlace)InsertDataObject(data);
        }

        /// <summary>
        /// Save an object into the database
        /// </summary>
        /// <param name="dbDO">The object to save</param>
        /// <returns><b>True</b> on success, otherwise- <b>False</b>.</returns>
        public bool SaveObject(IDbPlace dbDO)
        {
            return SaveDataObject(dbDO);
        }

        /// <summary>
        /// Removes an object from the database.
        /// </summary>
        /// <param name="dbDO"><i>definition</i>IDbPlace<i>/definition</i> The object to remove.</param>
        /// <returns><b>True</b> on success, otherwise- <b>False</b>.</returns>
        public bool RemoveObject(IDbPlace dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// Retrieves a place from the Database by its name.
        /// Name argument should be strongly in this format: country/state/city/street/building/front door.
        /// </summary>
        /// <param name="name">Place name</param>
        /// <returns> Found Place or <i>NULL</i> if place does not exist.</returns>
        public IDbPlace GetPlace(string name)
        {
            IDbPlace place = null;
            // Outside an import this is an exact match of the trimmed name on the Name column.
            // During an import only the in-memory index is searched, by decoded text. Places that
            // existed before the import are not found there.
            if (_importCreatedPlaces == null)
            {
                place = GetObjectByFilter<IDbPlace>("Name = ?", new object[] { name?.Trim() });
            }
            else
            {
                var placeName = name.DecodePlaceName();
                if (placeName != null)
                {
                    _importCreatedPlaces.TryGetValue(placeName.Text ?? placeName.ToString(), out place);
                }
            }
            return place;
        }

        /// <summary>
        /// place must not be null; the count is the number of facts linked to its ID.
        /// </summary>
        public int PlaceReferenceCount(IDbPlace place)
        {
            return (NextDB as IDbManagersProvider).DbFactManager.GetAssociatedWithPlaceFactsCount(place.ID);
        }

        protected new IDbPlace Get(IDataObject ido)
        {
            return (IDbPlace)base.Get(ido);
        }

        protected new IDbPlace GetCached(int objID)
        {
            return (IDbPlace)base.GetCached(objID);
        }

        public Task<ISortedList<IDbPlace>> GetSortedByName(bool isAscending = true)
        {
            var sortFields = new SortDescriptor("Name", isAscending , "FORMAT_PLACE_NAME");

            // Unwraps the aggregate exception so that callers of the task see the original error.
            return GetSortedList(new[] { sortFields }, Get, GetCached).ContinueWith<ISortedList<IDbPlace>>(t =>
            {
                if (t.Status == TaskStatus.Faulted)
                {
                    throw t.Exception.InnerException;
                }

                return t.Result;
            });
        }

        public IList<IDbPlace> GetAll()
        {
            return this.GetAll<IDbPlace>();
        }

        /// <summary>
        /// Place are small objects so we will not enumerate data row one by one(like in person, fact, etc), 
        /// but will pass full data set(all places).
        /// </summary>
        public IEnumerable<IDbPlace> EnumerateAllObjects()
        {
            return new DbObjectsEnumerable<IDbPlace>(DataProvider.EnumerateAllObjects(), Get<IDbPlace>);
        }

        public IList<int> GetAllIDs()
        {
            try
            {
                // When the data is not available, the exception is handled and an empty list is
                // returned instead of throwing.
                return PlaceProvider.GetAllIDs().Select(c => (int)c).ToList();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                return new List<int>();
            }
        }
        public IEnumerable<IDbPlace> EnumerateAllObjectsUsingNonMainDbAccessor()
        {
            // Loads only the ID and Name columns.
            return new DbObjectsEnumerable<IDbPlace>(DataProvider.EnumerateAllObjects(true,
                new List<string>() {"ID", "Name" }), Get<IDbPlace>);
        }

        protected override void OnBeginImporting()
        {
            base.OnBeginImporting();

            _importCreatedPlaces = new Dictionary<string, IDbPlace>();
        }

        protected override void OnEndImporting(bool bCanceled = false)
        {
            base.OnEndImporting(false);

            // Ends import mode, so GetPlace and CreateDbDataObjectImpl go back to database
            // lookups. OnBeginImporting must have run first, or the index is null here.
            _importCreatedPlaces.Clear();
            _importCreatedPlaces = null;
        }

        public IList<IDbPlace> GetRangOfPlaces(int startIndex, int count)
        {
            return GetObjectsRange<IDbPlace>(false, startIndex, count);
        }

        public IEnumerable<int> GetPlacesAssociatedWithPerson(int personId)
        {
            // Provider IDs are longs; each one is narrowed to int lazily as the sequence is
            // enumerated.
            foreach (long d in PlaceProvider.GetPlacesAssociatedWithPerson(personId))
            {
                yield return (int)d;
            }
        }

        public bool PersonHasAssociatedPlaces(int personId)
        {
            return PlaceProvider.PersonHasAssociatedPlaces(personId);
        }

        public IEnumerable<(int ID, string Name, IEnumerable<int> FactIds, int TotalUsageCount, string PlaceCoordinates, string PlaceOwnerName, bool HasUnknown)>
            GetPlaceDataForPlaceUsageReport(IEnumerable<int> personIds)
        {
            // Returns null rather than an empty sequence when the provider has no report support,
            // so callers must check. The projection is lazy and narrows long IDs and counts to
            // int.
            var provider = PlaceProvider as IPlaceProviderForReports;
            if (provider == null)
                return null;

            return provider.GetPlaceDataForPlaceUsageReport(personIds.Select(x => (long)x))
                .Select(x => ((int) x.ID, x.Name, x.FactIds.Select(y => (int) y), ((int) x.TotalUsageCount), x.PlaceCoordinates, x.PlaceOwnerName, x.HasUnknown));
        }

        /// <summary>
        /// Explicit implementation: reachable only through an IExtendedDbPlaceManager reference.
        /// </summary>
        IList<string> IExtendedDbPlaceManager.GetAllPlaceNames()
        {
            return PlaceProvider.GetAllPlaceNames();
        }
    }

}
