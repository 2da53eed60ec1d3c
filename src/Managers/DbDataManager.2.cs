/*
 * Base for table managers that wrap an IDataObjectProvider and hand out IDbDataObject wrappers,
 * each kept in a per-manager cache under GetCacheKey(id). Every create and read path that builds a
 * new wrapper goes through GenerateDbDataObjectForIDataObject, which calls the subclass factory
 * CreateDbDataObject and stores the result, so later lookups by the same ID reuse it. Insert, save
 * and remove run the same sequence around the provider call: Saving, then the write, then Saved,
 * triggers and PostSaved. Triggers are skipped while CommandManager.Executing is set, and triggers
 * and events are skipped while importing unless Syncing is true. Most provider calls swallow
 * DataIsNotAvailableException and fall back to null, an empty list, -1, 0 or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using VELBELIO.Shared.Commands;
using VELBELIO.Shared;
using TaldaTor.Shared;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>
	/// Base class for DB  data manager
	/// </summary>
	public abstract class DbDataManager : IDbDataManager
	{
		#region Fields
		/// <summary>
		/// Besides exposing Importing, this reference is cast to IDbManagersProvider to check
		/// IsReadOnly and to find other tables' managers by TableID.
		/// </summary>
		private readonly IVelbelioDatabaseNext _nextDB;
		/// <summary>
		/// Keyed by GetCacheKey. Entries are added by GenerateDbDataObjectForIDataObject, removed
		/// one at a time by RemoveDataObject and all at once by ClearCache. A miss reads as null,
		/// which the lookup methods treat as "load from the provider".
		/// </summary>
		private MyCache<IDbDataObject> _cache = new WeakRefDictionaryCache<IDbDataObject>();
		#endregion Fields

		#region Constructors
		
		protected DbDataManager(IVelbelioDatabaseNext nextDB)
		{
			_nextDB = nextDB;
		}
		#endregion Constructors

		#region Properties
		public IVelbelioDatabaseNext NextDB
		{
			get { return _nextDB; }
		}

		#region abstract interface
		/// <summary>
		/// The subclass supplies the row source, the wrapper factory and the table metadata that
		/// column-index lookups rely on.
		/// </summary>
		protected abstract IDataObjectProvider DataProvider { get; }
		protected abstract IDbDataObject CreateDbDataObject(IDataObject ido);
		protected abstract IDbDataObjectMetaData MetaData { get;  }
		public IDbDataObjectMetaData ObjectMetaData
		{
			get { return MetaData; }
		}
		#endregion

		#endregion Properties

		#region create&get&remove handling

		#region Create
		/// <summary>
		/// The provider creates a new row and returns its ID, and the row is then read back by that
		/// ID, wrapped and cached. No events or triggers run. Returns null if the provider throws
		/// DataIsNotAvailableException.
		/// </summary>
		protected IDbDataObject Create()
		{
			IDbDataObject resDbObj = null;
			try
			{
				long idoID = DataProvider.CreateObject();
				IDataObject ido = DataProvider.GetObject(idoID);
				resDbObj = GenerateDbDataObjectForIDataObject(ido);
			}
			catch (DataIsNotAvailableException)
			{ }
			return resDbObj;
		}

		/// <summary>
		/// Maps a positional row array to column names by index. data must be non-empty, and
		/// data[0] must be a boxed int or the cast throws. An ID of 0 is left out so the provider
		/// can assign one. Example: {0, "a", 5} gives {col1: "a", col2: 5}.
		/// </summary>
		private IDictionary<string, object> ConvertDataToIntialValuesAndCheckID(Object[] data)
		{
			var initialValues = new Dictionary<string, object>();
			if (data != null)
			{
				IDbDataObjectMetaData md = MetaData;
				if (((int)data[0]) != 0)
				{
					initialValues[md.Table.ColumnName(0)] = data[0];
				}
				for (int i = 1; i < data.Length; i++)
				{
					initialValues[md.Table.ColumnName(i)] = data[i];
				}
			}
			return initialValues;
		}

		/// <summary>
		/// Array entries past the column count are dropped. A key literally named "ID" is removed
		/// when its value is 0 or negative. Example: with column 0 named ID, {-1, "x", 7, 9} on a
		/// two-column table gives {col1: "x"}.
		/// </summary>
		private IDictionary<string, object> ConvertDataToInitialValues(Object[] data)
		{
			var initialValues = new Dictionary<string, object>();
			if (data != null)
			{
				IDbDataObjectMetaData md = MetaData;
				for (int i = 0; i < data.Length; i++)
				{
					if (i < md.Table.Columns.Length)
					{
						initialValues[md.Table.ColumnName(i)] = data[i];
					}
				}

				if (initialValues.ContainsKey("ID") && IntegralUnboxing.ToInt32(initialValues["ID"]) <= 0)
				{
					initialValues.Remove("ID");
				}
			}

			return initialValues;
		}

		/// <summary>
		/// Events and triggers receive the original data array, while the provider receives the
		/// dictionary after CorrectIDValueBeforeInsert has had a chance to change it.
		/// </summary>
		[Obsolete("'InsertNewDataObject' have to be used instead of"
			)]
		protected T CreateAndInsertDataObject<T>(Object[] data)
			where T : class, IDbDataObject
		{
			var initialValues = ConvertDataToIntialValuesAndCheckID(data);

			CorrectIDValueBeforeInsert(initialValues);
			return (T)InsertDataObject(data, initialValues);
		}

		/// <summary>
		/// Hook that runs before every insert through CreateAndInsertDataObject and
		/// InsertNewDataObject. It may edit the dictionary in place. The default does nothing.
		/// </summary>
		protected virtual void CorrectIDValueBeforeInsert(IDictionary<string, object> initialValues)
		{ }

		/// <summary>
		/// The array has one slot per column, with slot 0 (the ID position) set to 0 and every
		/// other slot left null.
		/// </summary>
		protected virtual Object[] CreateDefaultPOD()
		{
			Object[] defPOD = new Object[MetaData.Table.Columns.Length];
			defPOD[0] = 0;
			return defPOD;
		}

		/// <summary>
		/// Starts from CreateDefaultPOD and overwrites the slots named in the dictionary, so
		/// unnamed columns stay null and the ID stays 0 unless it is supplied.
		/// </summary>
		protected virtual Object[] ConvertToPOD(IDictionary<string, object> values)
		{
			Object[] pod = CreateDefaultPOD();
			if (values != null)
			{
				IDbDataObjectMetaData md = MetaData;
				foreach (KeyValuePair<string, object> value in values)
				{
					pod[md.Table.ColumnIndexFast(value.Key)] = value.Value;
				}
			}

			return pod;
		}

		/// <summary>
		/// The positional copy (pod) is built lazily, at most once, and only when some consumer
		/// needs it. Saving is raised only if something will receive it. If the provider returns
		/// null, no later stage runs and null is returned.
		/// </summary>
		protected T InsertNewDataObject<T>(IDictionary<string, object> values)
			where T : class, IDbDataObject
		{
			CorrectIDValueBeforeInsert(values);

			Object[] pod = null;
			if (HaveOnSavingToBeCalled)
			{
				pod = ConvertToPOD(values);

				// No object or old data exists yet, so Saving receives nulls for both and only the
				// new values.
				OnSaving(default(IDbDataObject), default(Object[]), pod);
			}

			IDbDataObject dataObj = CreateObjectWithInitialValues(values);
            if (dataObj != null)
            {
                if (HaveOnSavedToBeCalled)
                {
                    if (pod == null)
                    {
                        pod = ConvertToPOD(values);
                    }

                    OnSaved(dataObj, default(Object[]), pod);
                }

                // Triggers are suppressed while a command is executing. While importing they run
                // only if Syncing is set.
                if (!CommandManager.Executing)
                {
                    if (!Importing || Syncing)
                    {
                        if (pod == null)
                        {
                            pod = ConvertToPOD(values);
                        }

                        dataObj.PerformTriggers(default(Object[]), pod);
                    }
                }

                if (HaveOnPostSavedToBeCalled)
                {
                    if (pod == null)
                    {
                        pod = ConvertToPOD(values);
                    }

                    OnPostSaved(dataObj, default(Object[]), pod);
                }
            }

            return (T)dataObj;
		}

		#region Create with ID
		/// <summary>
		/// The caller chooses the ID. As with Create, the row is read back after creation, wrapped
		/// and cached, and null is returned on DataIsNotAvailableException.
		/// </summary>
		protected IDbDataObject CreateObjectWithID(int id)
		{
			IDbDataObject resDbObj = null;
			try
			{
				DataProvider.CreateObjectWithID(id);
				IDataObject ido = DataProvider.GetObject(id);
				resDbObj = GenerateDbDataObjectForIDataObject(ido);
			}
			catch (DataIsNotAvailableException)
			{ }
			return resDbObj;
		}

		#endregion

        /// <summary>
        /// The provider creates and returns the row in one call, and the row is wrapped and cached.
        /// Returns null on DataIsNotAvailableException.
        /// </summary>
        protected IDbDataObject CreateObjectWithInitialValues(IDictionary<string, object> data)
        {
            IDbDataObject resDbObj = null;
            try
            {
                IDataObject ido = DataProvider.CreateAndReturnObjectWithData(data);
                resDbObj = GenerateDbDataObjectForIDataObject(ido);
            }
            catch (DataIsNotAvailableException)
            { }
            return resDbObj;
        }

		#endregion Create

		#region Get
		/// <summary>
		/// Checks the cache first. On a miss the provider is queried, and both a null row and
		/// DataIsNotAvailableException yield null. A freshly wrapped object is cached for later
		/// calls.
		/// </summary>
		public IDbDataObject GetDataObject(int id)
		{
			IDbDataObject resDbObj = null;

			System.String cacheKey = GetCacheKey(id);

			resDbObj = _cache[cacheKey];

			if (resDbObj == null)
			{
				try
				{
					IDataObject ido = DataProvider.GetObject(id);
                    if (ido != null)
                    {
                        resDbObj = GenerateDbDataObjectForIDataObject(ido);
                    }
				}
				catch (DataIsNotAvailableException)
				{
					resDbObj = null;
				}
			}

			return resDbObj;
		}

		/// <summary>
		/// Reuses a cached wrapper for the row's ID when one exists, so each cached ID keeps a
		/// single wrapper. The long ID is narrowed to int for the key.
		/// </summary>
		protected IDbDataObject Get(IDataObject ido)
		{
			IDbDataObject resDbObj = GetCached((int)(ido.ID));

			if (resDbObj == null)
			{
				resDbObj = GenerateDbDataObjectForIDataObject(ido);
			}

			return resDbObj;
		}

		/// <summary>
		/// Same lookup as Get, but the result is cast to T, which throws InvalidCastException if
		/// the wrapper is not a T.
		/// </summary>
		protected T Get<T>(IDataObject ido)
		{
			IDbDataObject resDbObj = GetCached((int)(ido.ID));

			if (resDbObj == null)
			{
				resDbObj = GenerateDbDataObjectForIDataObject(ido);
			}

			return (T)resDbObj;
		}

		protected IDbDataObject GetCached(int objID)
		{
			string cacheKey = GetCacheKey(objID);
			IDbDataObject resDbObj = _cache[cacheKey];

			return resDbObj;
		}

		/// <summary>
		/// Always builds a new wrapper and stores it. Callers that may meet an existing row check
		/// GetCached first.
		/// </summary>
		private IDbDataObject GenerateDbDataObjectForIDataObject(IDataObject dataObj)
		{
			string cacheKey = GetCacheKey((int)dataObj.ID);
			IDbDataObject resDbObj = CreateDbDataObject(dataObj);
			_cache.Add(cacheKey, resDbObj);
			return resDbObj;
		}

		/// <summary>
		/// Direct access mode is passed to the provider while importing or syncing. Provider IDs
		/// are narrowed to int. A null result or a swallowed exception gives an empty list, never
		/// null.
		/// </summary>
		protected IList<int> GetIdOfObjectsByFilter(string whereClause, params object[] parameters)
		{
			IList<int> resultList = null;
			try
			{
				bool directAccessMode = NextDB.Importing || NextDB.Syncing;

				IList<long> objIDo = DataProvider.GetIdOfObjectsByFilter(whereClause, directAccessMode, parameters);

				if (objIDo != null)
				{
					resultList = (from lVal in objIDo
								  select (int)lVal).ToList();
				}
			}
			catch (DataIsNotAvailableException)
			{ }

			if (resultList == null)
			{
				resultList = new List<int>();
			}

			return resultList;
		}

		/// <summary>
		/// Uses the main queue.
		/// </summary>
		protected IList<T> GetObjectsByFilter<T>(string whereClause, params object[] parameters)
			where T : class, IDbDataObject
		{
			return GetObjectsByFilter<T>(true, whereClause, parameters);
		}

		/// <summary>
		/// For each match the provider first offers the ID. Returning true means the cached wrapper
		/// was used. Otherwise the provider passes the loaded row to the second callback, which
		/// wraps and caches it. A swallowed exception returns whatever was collected before it.
		/// </summary>
		protected IList<T> GetObjectsByFilter<T>(bool useMainQueue, string whereClause, params object[] parameters)
				where T : class, IDbDataObject
		{
			List<T> resultList = new List<T>();

			try
			{
				DataProvider.GetObjectsByFilter(useMainQueue, id =>
				{
					bool bSuccess = false;
					IDbDataObject dbObj = GetCached((int)id);
					if (dbObj != null)
					{
						resultList.Add((T)dbObj);
						bSuccess = true;
					}
					return bSuccess;
				}, ido =>
				{
					resultList.Add((T)Get(ido));
				}, whereClause,
						  parameters);
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return resultList;
		}

		/// <summary>
		/// Same two-callback flow as GetObjectsByFilter, but over a positional window of count rows
		/// starting at startIndex.
		/// </summary>
		protected IList<T> GetObjectsRange<T>(bool useMainQueue, long startIndex, long count)
				where T : class, IDbDataObject
		{
			List<T> resultList = new List<T>();

			try
			{
				DataProvider.GetObjectsRange(useMainQueue, id =>
				{
					bool bSuccess = false;
					IDbDataObject dbObj = GetCached((int)id);
					if (dbObj != null)
					{
						resultList.Add((T)dbObj);
						bSuccess = true;
					}
					return bSuccess;
				}, ido =>
				{
					resultList.Add((T)Get(ido));
				},
						  startIndex, count);
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return resultList;
		}

		/// <summary>
		/// Each match overwrites result, so with several matches the last one delivered is
		/// returned. With no match, or on a swallowed exception, the result is null.
		/// </summary>
		protected T GetObjectByFilter<T>(string whereClause, params object[] parameters)
			where T : class, IDbDataObject
		{
			T result = default(T);
			try
			{
				DataProvider.GetObjectsByFilter(true, id =>
				{
					bool bSuccess = false;
					IDbDataObject dbObj = GetCached((int)id);
					if (dbObj != null)
					{
						result = (T)dbObj;
						bSuccess = true;
					}
					return bSuccess;
				}, ido =>
				{
					result = (T)Get(ido);
				}, whereClause, parameters);
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return result;
		}

		/// <summary>
		/// -1 is returned only when ArgumentNullException or DataIsNotAvailableException is
		/// swallowed. Otherwise the provider's long value is narrowed to int.
		/// </summary>
		protected int GetObjectIdByFilter(string whereClause, params object[] parameters)
		{
			int result = -1;
			try
			{
				result = (int)DataProvider.GetObjectIDByFilter(whereClause, parameters);
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return result;
		}

		/// <summary>
		/// 0 on a swallowed ArgumentNullException or DataIsNotAvailableException.
		/// </summary>
		protected long GetNumberOfObjectsByFilter(string whereClause, params object[] parameters)
		{
			long result = 0;
			try
			{
				result = DataProvider.GetNumberOfObjectsByFilter(whereClause, parameters);
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return result;
		}

		/// <summary>
		/// Each ID is resolved through the manager of table objectLinkTableID, not this one, so its
		/// cache is used. The result is null, not empty, when an exception is swallowed.
		/// </summary>
		protected IList<T> GetObjectsLinkedToMediaFile<T>(long mediaFileID, long objectLinkTableID)
		{
			IList<T> result = null;
			try
			{
				result = DataProvider.GetObjectsIDLinkedToMediaFile(mediaFileID, objectLinkTableID)
					.Select(id =>
					{
						return (T)((IDbManagersProvider)NextDB).ManagerByID((NextDbUtil.TableID)(int)objectLinkTableID).GetDataObject((int)id);
					})
					.ToList();
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return result;
		}

		/// <summary>
		/// Same as the two-argument overload, with the link table name also passed to the provider.
		/// </summary>
		protected IList<T> GetObjectsLinkedToMediaFile<T>(long mediaFileID, long objectLinkTableID, string objectLinkTableName)
		{
			IList<T> result = null;

			try
			{
				result = DataProvider.GetObjectsIDLinkedToMediaFile(mediaFileID, objectLinkTableID, objectLinkTableName)
					.Select(id =>
					{
						return (T)((IDbManagersProvider)NextDB).ManagerByID((NextDbUtil.TableID)(int)objectLinkTableID).GetDataObject((int)id);
					})
					.ToList();
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return result;
		}

		/// <summary>
		/// Each row goes through Get, so cached wrappers are reused. Returns null when the provider
		/// returns null or an exception is swallowed.
		/// </summary>
		public IList<T> GetObjectsLinkedToTag<T>(long tagID, long objectLinkTableID)
		{
			System.Collections.Generic.IList<T> resultList = null;

			try
			{
				System.Collections.Generic.IList<IDataObject> ids = DataProvider.GetObjectsLinkedToTag(tagID, objectLinkTableID);
				if (ids != null)
				{
					resultList = ids.Select(ido => (T)Get(ido)
					).ToList();
				}
			}
			catch (ArgumentNullException)
			{

			}
			catch (DataIsNotAvailableException)
			{ }

			return resultList;
		}

		#endregion Get

		#region Event definition
		/// <summary>
		/// Raised around each write, in the order Saving, Saved, PostSaved. The arguments carry the
		/// object, the old data and the new data.
		/// </summary>
		public event EventHandler<DataEventArgs> Saving;
		public event EventHandler<DataEventArgs> Saved;
		public event EventHandler<DataEventArgs> PostSaved;
		#endregion

		#region On xxx handling
		/// <summary>
		/// InsertNewDataObject uses these to skip building data when nobody listens. They are
		/// virtual, so a subclass can force the stages to run.
		/// </summary>
		protected virtual bool HaveOnSavingToBeCalled
		{
			get { return Saving != null; }
		}
		protected virtual bool HaveOnSavedToBeCalled
		{
			get { return Saved != null; }
		}
		protected virtual bool HaveOnPostSavedToBeCalled
		{
			get { return PostSaved != null; }
		}

		/// <summary>
		/// Copies the delegate into a local first, so an unsubscribe between the null check and the
		/// call cannot leave a null to invoke.
		/// </summary>
		protected virtual void OnSaving(DataEventArgs e)
		{
			EventHandler<DataEventArgs> handlerCopy = Saving;
			if (handlerCopy != null)
			{
				handlerCopy(this, e);
			}
		}

		protected virtual void OnSaved(DataEventArgs e)
		{
			EventHandler<DataEventArgs> handlerCopy = Saved;
			if (handlerCopy != null)
			{
				handlerCopy(this, e);
			}
		}

		protected virtual void OnPostSaved(DataEventArgs e)
		{
			EventHandler<DataEventArgs> handlerCopy = PostSaved;
			if (handlerCopy != null)
			{
				handlerCopy(this, e);
			}
		}
		#endregion
		#endregion Saving&Removing handling

		/// <summary>
		/// Every cache read, write and removal goes through this method, so an override changes all
		/// keys consistently. The default is the decimal ID, for example 42 gives "42".
		/// </summary>
		protected virtual string GetCacheKey(int id)
		{
			return id.ToString();
		}

		protected void ClearCache()
		{
			_cache.Flush(true);
		}

		/// <summary>
		/// Reflects the database-wide import state, whereas Syncing is set separately on each
		/// manager.
		/// </summary>
		public bool Importing
		{
			get
			{
				return NextDB.Importing;
			}
		}
		#region insert handling

		/// <summary>
		/// When the database is read-only, returns null with no events. Otherwise Saving is always
		/// raised, the dictionary is derived from data if none is given, and after a successful
		/// create the order is triggers, then Saved, then PostSaved.
		/// </summary>
		protected IDbDataObject InsertDataObject(Object[] data, IDictionary<string, object> initialValues)
		{
			IDbDataObject dataObj = null;
			if (!(this.NextDB as IDbManagersProvider).IsReadOnly)
			{
				OnSaving(default(IDbDataObject), default(Object[]), data);

				if (initialValues == null)
				{
					initialValues = ConvertDataToInitialValues(data);
				}

				dataObj = CreateObjectWithInitialValues(initialValues);
                if (dataObj != null)
                {
                    if (!CommandManager.Executing)
                    {
                        if (!Importing || Syncing)
                        {
                            dataObj.PerformTriggers(default(Object[]), data);
                        }
                    }

                    OnSaved(dataObj, default(Object[]), data);
                    OnPostSaved(dataObj, default(Object[]), data);
                }
			}
			return dataObj;
		}

#endregion insert

		/// <summary>
		/// Builds the dictionary from data with ConvertDataToInitialValues, so an "ID" of 0 or
		/// below is dropped.
		/// </summary>
		public IDbDataObject InsertDataObject(Object[] data)
		{
			return InsertDataObject(data, null);
		}

		/// <summary>
		/// Returns false and does nothing when the database is read-only or the object is not a
		/// NextDbRecord. Links pointing at the object are handled before the delete is attempted.
		/// The same DataEventArgs instance is reused for Saving, Saved and PostSaved.
		/// </summary>
		public bool RemoveDataObject(IDbDataObject dataObject)
		{
            bool deletedFromDb = false;

			if ((this.NextDB as IDbManagersProvider).IsReadOnly)
			{
                return deletedFromDb;
			}

			var dbObj = dataObject as NextDbRecord;

            if (dbObj == null)
            {
                return deletedFromDb;
            }

			// Runs before the object's own removal, so its dependants are deleted or unlinked even
			// if that removal then fails.
			RemoveLinksToObject(dataObject);

			object[] originalData = null;
			DataEventArgs deargs = null;
			if (!Importing || Syncing)
			{
				// Old data is captured only when events or triggers will use it. During a plain
				// import it stays null.
				originalData = dataObject.Data;
				deargs = new DataEventArgs(dataObject, originalData, default(object[]));
				OnSaving(deargs);
			}

			// Computed before removal, while the object's ID is still available.
			string cacheKey = GetCacheKey(dataObject.ID);

			try
			{
				dbObj.DataObject.Remove();
                deletedFromDb = true;
            }
			catch (DataIsNotAvailableException)
			{}

            // Only a successful delete evicts the cache entry, runs triggers with the old data and
            // null new data, raises Saved and PostSaved, and disposes the object.
            if (deletedFromDb)
            {
                _cache.Remove(cacheKey);

                if (!CommandManager.Executing)
                {
                    if (!Importing || Syncing)
                    {
                        dataObject.PerformTriggers(originalData, default(object[]));
                    }
                }

                if (!Importing || Syncing)
                {
                    OnSaved(deargs);
                    OnPostSaved(deargs);
                }

                if (dataObject is IDisposable)
                {
                    ((IDisposable)dataObject).Dispose();
                }
            }

            return deletedFromDb;
		}

		/// <summary>
		/// Returns false without saving when the database is read-only or the object is not a
		/// NextDbRecord. The stages after a successful write run in the order record handlers,
		/// Saved, triggers, PostSaved.
		/// </summary>
		public bool SaveDataObject(IDbDataObject dataObject)
		{
			if ((this.NextDB as IDbManagersProvider).IsReadOnly)
			{
				return false;
			}

			var dbObj = dataObject as NextDbRecord;

			if (dbObj == null)
			{
				return false;
			}

			object[] newData = null;
			if (!Importing || Syncing)
			{
				newData = dataObject.Data;
			}

			object[] originalData = null;
			if (!Importing || Syncing)
			{
				// The old values come from the provider's snapshot before changes. That snapshot
				// is wrapped directly with CreateDbDataObject, so it never enters the cache.
				IDataObject originalDataProvider = DataProvider.GetObjectBeforeChanges(dbObj.DataObject);
                originalData = CreateDbDataObject(originalDataProvider).Data;
                OnSaving(dataObject, originalData, newData);
			}

            bool savedToDb = true;
			try
			{
                dbObj.DataObject.Save();
			}
			catch (DataIsNotAvailableException)
			{
                // Saving has already been raised by this point, but none of the later stages run,
                // and false is returned.
                savedToDb = false;
            }

			if (savedToDb)
			{
				// The record's own save handlers run even during a plain import, where both data
				// arrays are null.
				if (dbObj.ShouldSaveHandlersBeInvoked)
				{
					DataEventArgs args = new DataEventArgs(dataObject, originalData, newData);
					dbObj.InvokeSaveHandlers(dbObj, args);
				}

				if (!Importing || Syncing)
				{
					OnSaved(dataObject, originalData, newData);
				}
                

                if (!CommandManager.Executing)
                {
                    if(!Importing || Syncing)
                    {
                        dataObject.PerformTriggers(originalData, newData);
                    }
                }

                if (!Importing || Syncing)
                {
                    OnPostSaved(dataObject, originalData, newData);
                }
                
			}

            return savedToDb;
        }


		/// <summary>
		/// Any exception gives 0. The provider's long count is narrowed to int.
		/// </summary>
		public int ObjectsCount
		{
			get
			{
				try
				{
					return (int)DataProvider.GetCount();
				}
				catch
				{ }
				return 0;
			}
		}

		/// <summary>
		/// When true, events and triggers run during an import, and filter-by-ID queries use direct
		/// access.
		/// </summary>
		public bool Syncing { get; set; }

		#region On xxx handling
		/// <summary>
		/// These helpers wrap the object and both data arrays in a new DataEventArgs for the
		/// virtual raisers.
		/// </summary>
		protected void OnSaving(IDbDataObject obj, Object[] oldData, Object[] newData)
		{
			DataEventArgs args = new DataEventArgs(obj, oldData, newData);
			OnSaving(args);
		}

		protected void OnSaved(IDbDataObject obj, Object[] oldData, Object[] newData)
		{
			DataEventArgs args = new DataEventArgs(obj, oldData, newData);
			OnSaved(args);
		}

		protected void OnPostSaved(IDbDataObject obj, Object[] oldData, Object[] newData)
		{
			DataEventArgs args = new DataEventArgs(obj, oldData, newData);
			OnPostSaved(args);
		}
		#endregion

		/// <summary>
		/// dataObject must also implement IDbDataObjectMetaData or the cast throws. For each link,
		/// the manager owning the referencing table is found, the rows pointing at this object are
		/// selected, and each is either deleted or has its reference column set to null and is
		/// saved.
		/// </summary>
		private void RemoveLinksToObject(IDbDataObject dataObject)
		{
			for (int i = 0; i < ((IDbDataObjectMetaData)dataObject).Link.Length; i++)
			{
				DbLink link = ((IDbDataObjectMetaData)dataObject).Link[i];
				if (link != null)
				{
					IDbDataManager srcManager = ((IDbManagersProvider)NextDB).ManagerByID((NextDbUtil.TableID)link.DataObject.Table.LinkTableID);
					Tuple<string, object[]> sqlFilter = null;

					// A column named "LinkID" is paired with the column after it, which holds the
					// target table's LinkTableID. Example: LinkID at index 3 gives "col3 = ? AND
					// col4 = ?" with (this ID, this table's LinkTableID).
					if (link.DataObject.Table.Columns[link.ColumnIndex].Name.Equals("LinkID"))
					{
						sqlFilter = SqlFilterFromColumnValuesFilter(link.DataObject, new[]
							{
								new KeyValuePair<int, object>(link.ColumnIndex, dataObject.ID),
								new KeyValuePair<int, object>(link.ColumnIndex + 1, ((IDbDataObjectMetaData)dataObject).Table.LinkTableID)
							});
					}
					else
					{
						sqlFilter = SqlFilterFromColumnValuesFilter(link.DataObject, new[] { new KeyValuePair<int, object>(link.ColumnIndex, dataObject.ID) });
					}
					IList<IDbDataObject> dbObjects = ((DbDataManager)srcManager).GetObjectsByFilter<IDbDataObject>(sqlFilter.Item1, sqlFilter.Item2);

					foreach (var dbObj in dbObjects)
					{
						if (link.LinkRemove == LinkRemove.Delete)
						{
							// remove linked object
							dbObj.Remove();
						}
						else
						{
							// nulify link at target object
							((NextDbRecord)dbObj).SetData(link.ColumnIndex, null);
							// Each save goes through that manager's SaveDataObject path, so events
							// and triggers fire for every modified row.
							dbObj.Save();
						}
					}
				}
			}
		}

		/// <summary>
		/// Joins "Column = ?" terms with " AND ", adding parameters in the same order. Example:
		/// {(2, 5)} where column 2 is Name gives ("Name = ?", [5]). A null or empty input gives
		/// ("", empty array).
		/// </summary>
		protected static Tuple<string, object[]> SqlFilterFromColumnValuesFilter<T>(IDbDataObjectMetaData metaData, KeyValuePair<int, T>[] columnValues)
		{
			if ((columnValues != null) && (columnValues.Length > 0))
			{
				StringBuilder sqlFilter = new StringBuilder();
				object[] sqlParameters = new object[columnValues.Length];
				int paramIdx = 0;

				foreach (var val in columnValues)
				{
					if (sqlFilter.Length > 0)
					{
						sqlFilter.Append(" AND ");
					}

					string DbcColumnName = metaData.Table.Columns[val.Key].Name;
					sqlFilter.AppendFormat("{0} = ?", DbcColumnName);
					sqlParameters[paramIdx++] = val.Value;
				}

				return Tuple.Create(sqlFilter.ToString(), sqlParameters);
			}
			return Tuple.Create("", new object[0]);
		}
		/// <summary>
		/// Same form as the index-based overload, but the keys are used as column names directly.
		/// </summary>
		protected static Tuple<string, object[]> SqlFilterFromColumnValuesFilter(KeyValuePair<string, object>[] columnValues)
		{
			if ((columnValues != null) && (columnValues.Length > 0))
			{
				StringBuilder sqlFilter = new StringBuilder();
				object[] sqlParameters = new object[columnValues.Length];
				int paramIdx = 0;

				foreach (var val in columnValues)
				{
					if (sqlFilter.Length > 0)
					{
						sqlFilter.Append(" AND ");
					}

					sqlFilter.AppendFormat("{0} = ?", val.Key);
					sqlParameters[paramIdx++] = val.Value;
				}

				return Tuple.Create(sqlFilter.ToString(), sqlParameters);
			}
			return Tuple.Create("", new object[0]);
		}
		

		/// <summary>
		/// The ?? guarantees callers never receive null.
		/// </summary>
		internal IList<IDbDataObject> GetAll(IDbDataObjectMetaData metaData, KeyValuePair<int, int>[] columValuesFilter)
		{
			return GetAll<IDbDataObject>(metaData, columValuesFilter) ?? new List<IDbDataObject>();
		}

		protected IList<T> GetAll<T>(IDbDataObjectMetaData metaData, KeyValuePair<int, int>[] columValuesFilter)
			where T : class, IDbDataObject
		{
			var sqlFilter = SqlFilterFromColumnValuesFilter(metaData, columValuesFilter);
			return GetObjectsByFilter<T>(sqlFilter.Item1, sqlFilter.Item2);
		}
		protected IList<T> GetAll<T>(KeyValuePair<string, object>[] columValuesFilter)
			where T : class, IDbDataObject
		{
			var sqlFilter = SqlFilterFromColumnValuesFilter(columValuesFilter);
			return GetObjectsByFilter<T>(sqlFilter.Item1, sqlFilter.Item2);
		}

		/// <summary>
		/// Returns null when no manager exists for the link's table. Otherwise the LinkId is looked
		/// up through that manager's cache-aware GetDataObject.
		/// </summary>
		public IDbDataObject GetLinkedObject(IDbLinkObject linkObject)
		{
			var linkedMgr = ((IDbManagersProvider)_nextDB).ManagerByID((NextDbUtil.TableID)linkObject.TableId);
			if (linkedMgr == null)
			{
				return null;
			}

			return linkedMgr.GetDataObject(linkObject.LinkId);
		}

		#region linked counters tools

		/// <summary>
		/// Iterates through all 'UpLinkedMediaCounterObjects' recursively and update linked media count
		/// </summary>
		/// <param name="mediaCounter">lowest level db object, must implement 'IDbMediaCounter' interface</param>
		/// <param name="step">step, could be positive or negative</param>
		protected void AdjustLinkedMediaCounters(IDbMediaCounter mediaCounter, int step)
		{
			// A zero step would change nothing, so the walk is skipped.
			if (step == 0)
			{
				return;
			}

			// Depth first: each parent is adjusted and saved before its own parents are visited.
			// Example: step -1 on a chain A→B→C lowers both B and C by 1.
			foreach (var upLinkedObject in mediaCounter.UpLinkedMediaCounterObjects)
			{
				if (upLinkedObject != null)
				{
					upLinkedObject.MediaIndirectlyLinkedCount += step;
					((IDbDataObject)upLinkedObject).Save();
					AdjustLinkedMediaCounters(upLinkedObject, step);
				}
			}
		}

		#endregion linked counters tools

		#region Updated objects

		/// <summary>
		/// Unlike most methods here, this one lets DataIsNotAvailableException reach the caller.
		/// </summary>
		internal DateTime GetMaxDateTime(string columnName)
		{
			DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			try
			{
				result = this.DataProvider.GetMaxDateTime(columnName);
			}
			catch (DataIsNotAvailableException ex)
			{
				throw ex;
			}

			return result;
		}

		/// <summary>
		/// Both bounds are inclusive.
		/// </summary>
		public IList<IDbDataObject> GetUpdatedObjects(DateTime begin, DateTime end)
		{
			return GetObjectsByFilter<IDbDataObject>("UpdateDate >= ? AND UpdateDate <= ?", new object[] { begin, end });
		}

		public IList<int> GetUpdatedObjectsId(DateTime begin, DateTime end)
		{
			return GetIdOfObjectsByFilter("UpdateDate >= ? AND UpdateDate <= ?", new object[] { begin, end });
		}

		/// <summary>
		/// Matches rows created strictly after begin and updated within [begin, end]. begin is
		/// therefore passed twice, in the order the placeholders appear.
		/// </summary>
		public IList<int> GetCreatedObjectsIdBetweenUpdateDates(DateTime begin, DateTime end)
		{
			return GetIdOfObjectsByFilter("CreateDate > ? AND UpdateDate >= ? AND UpdateDate <= ?", new object[] { begin, begin, end });
		}

		#endregion

		#region RetriveSortedContents

		/// <summary>
		/// A faulted sort task rethrows its first inner exception inside the continuation instead
		/// of reading Result. The caller's accessors decide how rows and cached IDs become T.
		/// </summary>
		internal Task<SortedList<T>> GetSortedList<T>(IEnumerable<SortDescriptor> sortDesc, Func<IDataObject, T> dbObjectAccessor, Func<int, T> chachedDbObjectAccessor)
			where T : IDbDataObject
		{
			return DataProvider.GetSorted(sortDesc).ContinueWith(t =>
			{
				if (t.Status == TaskStatus.Faulted)
					throw t.Exception.InnerException;
				return new SortedList<T>(t.Result, new AccessorsDbObjectProvider<T>(dbObjectAccessor, chachedDbObjectAccessor));
			});
		}

        /// <summary>
        /// Construction of the list is left to listCreator, which receives the provider's sorted
        /// result.
        /// </summary>
        internal Task<SearchableList> GetSearchableSortedList<SearchableList, T>(IEnumerable<SortDescriptor> sortDesc, Func<IUpdatableSortedDataProvider, SearchableList> listCreator)
            where SearchableList : SortedList<T>
            where T : IDbDataObject
        {
            return DataProvider.GetSorted(sortDesc)
                .ContinueWith(t =>
            {
                if (t.Status == TaskStatus.Faulted)
                    throw t.Exception.InnerException;
                IUpdatableSortedDataProvider dataProvider = t.Result;
                return listCreator(dataProvider);
            });
        }

        #endregion RetriveSortedContents

        #region BulkOperationsSupport
        /// <summary>
        /// Lazy: rows are wrapped through Get as the sequence is enumerated, reusing cached
        /// wrappers.
        /// </summary>
        public IEnumerable<IDbDataObject> EnumerateAllObjects()
		{
			return new DbObjectsEnumerable<IDbDataObject>(DataProvider.EnumerateAllObjects(false, null), Get);
		}

		/// <summary>
		/// The provider streams each matching row, and the row is wrapped through Get and cast to T
		/// before action runs.
		/// </summary>
		protected void FilterAndProcess<T>(Action<T> action, string sqlFilter, params object[] parameters)
			where T : class, IDbDataObject
		{
			this.DataProvider.FilterAndProcess(ido => action((T)Get(ido)), sqlFilter, parameters);
		}

		/// <summary>
		/// Loads and wraps every row at once. The cast throws if any wrapper is not a T.
		/// </summary>
		protected IList<T> GetAll<T>()
		{
			return EnumerateAllObjects().Select(dbDO => (T)dbDO).ToList();
		}

		public IList<IDbDataObject> GetAll()
		{
			return GetAll<IDbDataObject>();
		}

		#endregion BulkOperationsSupport

		/// <summary>
		/// False on DataIsNotAvailableException.
		/// </summary>
		public bool IsIdPresentAmongLinkedToTag(long tagID, long objectLinkTableID, long objectID)
		{
			bool result = false;

			try
			{
				result = DataProvider.IsIdPresentAmongObjectsLinkedToTag(tagID, objectLinkTableID, objectID);
			}
			catch (DataIsNotAvailableException)
			{
			}

			return result;
		}

		/// <summary>
		/// False on DataIsNotAvailableException.
		/// </summary>
		public bool ContainsObject(int id)
		{
			bool result = false;
			try
			{
				result = DataProvider.ContainsObject(id);
			}
			catch (DataIsNotAvailableException)
			{
			}

			return result;
		}

		#region Importing mode support

		public void BeginImporting()
		{
			// The flag is set before the subclass hook runs, so the hook sees direct-access
			// creation already active.
			DataProvider.CreateObjectWithDirectAccessMode = true;
			OnBeginImporting();
		}

		public void EndImporting(bool bCanceled = false)
		{
			// The flag is cleared before OnEndImporting runs. The default hook therefore turns
			// unsaved-change tracking back on for each cached record.
			DataProvider.CreateObjectWithDirectAccessMode = false;
			OnEndImporting(bCanceled);
		}

		protected virtual void OnBeginImporting() { }

		protected virtual void OnEndImporting(bool bCanceled = false)
		{
			// Visits every cached record with a non-empty key and sets its tracking to the
			// opposite of the current direct-access flag.
			foreach (string key in _cache.GetKeys())
			{
				if (!string.IsNullOrEmpty(key))
				{
					NextDbRecord dbObj = _cache[key] as NextDbRecord;
					if (dbObj != null && dbObj.DataObject != null)
					{
						dbObj.DataObject.IsTrackUnsavedChangesEnable = !DataProvider.CreateObjectWithDirectAccessMode;
					}
				}
			}
		}

		#endregion Importing mode support

		/// <summary>
		/// Registers on save handler in a weak manner. Protected from fails if handler is missed.
		/// </summary>
		public void RegisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler)
		{
			// Does nothing when the ID resolves to null or to something other than a NextDbRecord.
			// Otherwise the handler is attached to the record's "OnSaveHandlers" event by name.
			if (GetDataObject(objectID) is NextDbRecord record)
			{
				WeakEventManagerHelper.AddHandler<NextDbRecord, DataEventArgs>(record, "OnSaveHandlers", handler);
			}
		}

		/// <summary>
		/// Unregisters on save handler in a weak manner. Protected from fails if handler is missed.
		/// </summary>
		public void UnregisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler)
		{
			// Mirrors registration: the handler is detached by the same event name, and nothing
			// happens when the record cannot be resolved.
			if (GetDataObject(objectID) is NextDbRecord record)
			{
				WeakEventManagerHelper.RemoveHandler<NextDbRecord, DataEventArgs>(record, "OnSaveHandlers", handler);
			}
		}
	}

}
