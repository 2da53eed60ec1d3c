/*
 * Manages places through an IPlaceProvider: creates, finds, counts, sorts and enumerates them,
 * storing names in encoded form from PlaceName. Between OnBeginImporting and OnEndImporting, each
 * created place is also kept in a dictionary keyed by its decoded name. In that window, name
 * lookups use only the dictionary instead of the database filter. PlaceSaved handlers are raised
 * from OnSaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
	public class DbPlaceManager : DbDataManager, IDbPlaceManager
	{
		private IPlaceProvider _placeProvider;
		/// <summary>
		/// Non-null only between OnBeginImporting and OnEndImporting; while it is set, GetPlace and
		/// CreateDbDataObjectImpl work in import mode.
		/// </summary>
		private IDictionary<string, IDbPlace> _importCreatedPlaces; 

		public event EventHandler<DataEventArgs> PlaceSaved;

		public DbPlaceManager(IVelbelioDatabaseNext nextDB, IPlaceProvider placeProvider)
			: base(nextDB)
		{
			_placeProvider = placeProvider;
		}

		#region IDbDataManager
		protected override VELBELIO.Data.DF.DataObjectProvider.IDataObjectProvider DataProvider
		{
			get
			{
				return PlaceProvider;
			}
		}
		#endregion

		public IPlaceProvider PlaceProvider
		{
			get
			{
				return _placeProvider;
			}
		}

		#region DbDataObjectManager implementation
		protected override IDbDataObjectMetaData MetaData
		{
			get
			{
				return NextDbUtil.Place;
			}
		}

		protected override bool HaveOnSavedToBeCalled
		{
			get
			{
				// A PlaceSaved subscriber alone is enough to make this true.
				return base.HaveOnSavedToBeCalled || PlaceSaved != null;
			}
		}

		protected override void OnSaved(DataEventArgs e)
		{
			base.OnSaved(e);
			// Copied to a local so the handler checked for null is the one invoked, even if a
			// subscriber detaches in between.
			var placeSaved = PlaceSaved;
			if (placeSaved != null)
			{
				placeSaved(this, e);
			}
		}

		protected override IDbDataObject CreateDbDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
		{
			return CreateDbDataObjectImpl(ido);
		}

		private NextDbPlace CreateDbDataObjectImpl(VELBELIO.Data.DF.DataObjects.IDataObject ido)
		{
			var retVal = new NextDbPlace(ido, this);
			if(_importCreatedPlaces != null)
			{
				PlaceName newPlaceName = retVal.Name.DecodePlaceName();
				if (newPlaceName != null)
				{
					// The key is the decoded Text, or ToString when Text is null; a later place
					// with the same key replaces the earlier entry.
					var retKey = newPlaceName.Text ?? newPlaceName.ToString();

					_importCreatedPlaces[retKey] = retVal;
				}
			}
			return retVal;
		}
		#endregion
	
		public IDbPlace CreatePlace(PlaceName name)
		{
			// Both dates read the clock separately; DisplayName and UID start empty.
			var data = new Dictionary<string, object>
				{
					{"Name", name.EncodePlaceName()},
					{"DisplayName", ""},
					{"CreateDate", DateTimeProvider.Instance.CurrentUTC},
					{"UpdateDate", DateTimeProvider.Instance.CurrentUTC},
					{"UID", ""},
				};

			return InsertNewDataObject<IDbPlace>(data);
		}

		public IDbPlace CreatePlace(string name)
		{
			// Find-or-create: an existing place with this name is returned unchanged, and nothing
			// is saved.
			var retVal = GetPlace(name);
			if(retVal == null)
			{
				retVal = CreatePlace(name.DecodePlaceName());
				retVal.Name = name; // To prevent name reformat with decoded-encoded PlaceName
				retVal.Save();
			}
			return retVal;
		}

		public IDbPlace Get(int id)
		{
			return (IDbPlace)this.GetDataObject(id);
		}

		public IDbPlace InsertObject(object[] data)
		{
			return (IDbPlace)this.InsertDataObject(data);
		}

		public bool SaveObject(IDbPlace dbDO)
		{
			return this.SaveDataObject(dbDO);
		}

		public bool RemoveObject(IDbPlace dbDO)
		{
			return this.RemoveDataObject(dbDO);
		}

		public IDbPlace GetPlace(string name)
		{
			IDbPlace retVal = null;
			if (_importCreatedPlaces == null)
			{
				// Outside an import, this is an exact match on the stored Name string.
				retVal= this.GetObjectByFilter<IDbPlace>("Name = ?", name);
			}
			else
			{
				// During an import, only places created in this import are found, using the same
				// key as CreateDbDataObjectImpl; a name that decodes to null gives null.
				var newPlaceName = name.DecodePlaceName();
				if (newPlaceName != null)
				{
					var retKey = newPlaceName.Text ?? newPlaceName.ToString();

					_importCreatedPlaces.TryGetValue(retKey, out retVal);
				}
			}
			return retVal;
		}

		public int PlaceCount
		{
			get
			{
				return (int)_placeProvider.GetCount();
			}
		}

		public int PlaceReferenceCount(IDbPlace place)
		{
			// Counts through the fact manager, reached by casting the database to
			// IDbManagersProvider.
			return ((IDbManagersProvider)NextDB).DbFactManager.GetAssociatedWithPlaceFactsCount(place.ID);
		}

		protected IDbPlace Get(VELBELIO.Data.DF.DataObjects.IDataObject ido)
		{
			return (IDbPlace)base.Get(ido);
		}

		protected IDbPlace GetCached(int objID)
		{
			return (IDbPlace)base.GetCached(objID);
		}

		public System.Threading.Tasks.Task<ISortedList<IDbPlace>> GetSortedByName(bool isAscending = true)
		{
			var descriptor = new SortDescriptor("Name", isAscending, "FORMAT_PLACE_NAME"); 

			var retVal = GetSortedList(new SortDescriptor[] { descriptor }, Get, GetCached);

			// Rethrows the inner exception of a faulted sort, so an awaiting caller sees it
			// instead of an AggregateException; otherwise the result is cast to the place list
			// type.
			return retVal.ContinueWith(t =>
			{
				if (t.Status == System.Threading.Tasks.TaskStatus.Faulted)
				{
					throw t.Exception.InnerException;
				}
				return (ISortedList<IDbPlace>)t.Result;
			});
		}
		public IList<IDbPlace> GetAll()
		{
			return base.GetAll<IDbPlace>();
		}

		public IEnumerable<IDbPlace> EnumerateAllObjects()
		{
			return new DbObjectsEnumerable<IDbPlace>(DataProvider.EnumerateAllObjects(), Get<IDbPlace>);
		}

		public IList<int> GetAllIDs()
		{
			try
			{
				return PlaceProvider.GetAllIDs().Select(c => (int) c).ToList();
			}
			catch(DataIsNotAvailableException)
			{
				return new List<int>();
			}
		}

		public IEnumerable<IDbPlace> EnumerateAllObjectsUsingNonMainDbAccessor()
		{
			// Loads only the ID and Name columns.
			return new DbObjectsEnumerable<IDbPlace>(DataProvider.EnumerateAllObjects(true, new List<string> { "ID", "Name" }), Get<IDbPlace>);
		}

		protected override void OnBeginImporting()
		{
			base.OnBeginImporting();
			_importCreatedPlaces = new Dictionary<string, IDbPlace>();
		}

		protected override void OnEndImporting(bool bCanceled = false)
		{
			base.OnEndImporting(false);
			// Clearing and dropping the dictionary sends GetPlace back to database lookups.
			_importCreatedPlaces.Clear();
			_importCreatedPlaces = null;
		}

		public IList<IDbPlace> GetRangOfPlaces(int startIndex, int count)
		{
			return GetObjectsRange<IDbPlace>(startIndex: startIndex, count: count);
		}
	}
}
