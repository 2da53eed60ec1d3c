/*
 * Turns rows from a subclass-supplied IDataObjectProvider into IDbDataObject records and keeps
 * each record it builds in a per-manager cache keyed by GetCacheKey. Reads try the cache first and
 * fall back to the provider, so a cached row is returned as the same instance. Insert, save and
 * remove convert values between column-name dictionaries and column-ordered arrays (POD). They
 * raise Saving, Saved and PostSaved, record history commands and run triggers. Events and triggers
 * are skipped while NextDB.Importing is true unless Syncing is set. DataIsNotAvailableException
 * from the provider is mostly caught, reported to the notifyee given by SetExceptionNotifyee, and
 * replaced by a fallback result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Providers.IDO;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using VELBELIO.Shared.Extensions;
using VELBELIO.Data.NextDB.Commands;
using static VELBELIO.Data.NextDB.NextDbUtil;
using VELBELIO.Data.NextDB.Sort;
using System.Runtime.CompilerServices;
using TaldaTor.Shared;
using VELBELIO.Data.NextDB.Utils;

namespace VELBELIO.Data.NextDB.Managers
{
    // Base class for managing db data
    public abstract class DbDataManager : IDbDataManager
    {
        /// <summary>
        /// Database facade. It is cast to IDbManagersProvider to reach other tables' managers, the
        /// read-only flag and the sync-version manager.
        /// </summary>
        private readonly IVelbelioDatabaseNext _nextDB;

        protected DbDataManager(IVelbelioDatabaseNext nextDB)
        {
            _nextDB = nextDB;
        }

        #region Properties

        public IVelbelioDatabaseNext NextDB => _nextDB;

        // VELBELIO.Data.DB.DbDataManager.IDbDataManager.ObjectMetaData
        // VELBELIO.Data.NextDb.Manager.IDbDataManager.ObjectMetaData
        public IDbDataObjectMetaData ObjectMetaData => MetaData;

        /// <summary>
        /// Every read and write in this class goes through this provider. As a property it is read
        /// again on each use rather than captured once.
        /// </summary>
        protected abstract IDataObjectProvider DataProvider { get; }
        /// <summary>
        /// Holds the record built for each key, so repeated reads of a cached row share one
        /// instance. It is filled only by GenerateDbDataObjectForIDataObject, emptied per key by
        /// RemoveDataObject, and flushed by ClearCache.
        /// </summary>
        private readonly MyCache2<int, IDbDataObject> _cache = new WeakRefDictionaryCache2<int, IDbDataObject>();

        #endregion

        #region Create, ... iherited members                


        /// <summary>
        /// Asks the provider for a new row, loads it by the returned id, then wraps and caches it.
        /// If the provider reports the data unavailable, the notifyee is told and null is returned.
        /// </summary>
        protected IDbDataObject Create()
        {
            IDbDataObject dbDO = null;
            try
            {
                long objID = DataProvider.CreateObject();
                IDataObject ido = DataProvider.GetObject(objID);
                dbDO = GenerateDbDataObjectForIDataObject(ido);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return dbDO;
        }

        /// <summary>
        /// Maps positional values to column names by index. Element 0 is the ID and is kept only
        /// when nonzero; it is unboxed as int, so it must be a boxed int and the array must not be
        /// empty. For example, {0, "a", 5} gives entries only for the names of columns 1 and 2.
        /// Null data gives an empty dictionary.
        /// </summary>
        private IDictionary<string, object> ConvertDataToIntialValuesAndCheckID(object[] data)
        {
            var values = new Dictionary<string, object>();
            if (data != null)
            {
                var metaData = MetaData;
                if ((int)data[0] != 0)
                {
                    values[metaData.Table.ColumnName(0)] = data[0];
                }
                for (int i = 1; i < data.Length; i++)
                {
                    values[metaData.Table.ColumnName(i)] = data[i];
                }
            }
            return values;
        }

        /// <summary>
        /// Unlike the array version above, the ID is dropped when zero or negative rather than only
        /// when zero. It is found by the literal key "ID" and compared through ToInt32, so a long
        /// ID is handled as well.
        /// </summary>
        protected virtual IDictionary<string, object> ConvertDataToInitialValues(IEnumerable<object> data)
        {
            var values = CreateObjectDictionary(data);
            // if data[0] is less or equal than zero, remove it from the list ...
            if (values.TryGetValue("ID", out object o) && o.ToInt32() <= 0)
            {
                values.Remove("ID");
            }
            return values;
        }

        /// <summary>
        /// Pairs each value with the name of the column at the same position. Columns listed by
        /// Compatibility_GetLongToIntColumns have long values narrowed to int. With column 3
        /// listed, a long 7 at index 3 becomes int 7 while longs in other columns stay long. In the
        /// default unchecked context a long outside int range wraps. ToDictionary throws on
        /// duplicate column names. Null data gives an empty dictionary.
        /// </summary>
        protected virtual IDictionary<string, object> CreateObjectDictionary(IEnumerable<object> data)
        {
            IEnumerable<int> convertColumns = (this.MetaData as IDbRecordMetaData)?.Compatibility_GetLongToIntColumns();
            var convertColumnsSet = new HashSet<int>(convertColumns ?? Enumerable.Empty<int>());

            var values = ((data == null) ? null : data
                .Select((value, i) => new { key = this.MetaData.Table.ColumnName(i),
                                            value = (convertColumnsSet.Contains(i) && value is long) ? (object)(int)(long)value : value })
                .ToDictionary(x => x.key, x => x.value)) ?? new Dictionary<string, object>();

            return values;
        }

        /// <summary>
        /// Called by InsertNewDataObject on the initial values before they reach the provider;
        /// overrides may change the dictionary in place.
        /// </summary>
        protected virtual void CorrectIDValueBeforeInsert(IDictionary<string, object> initialValues)
        {
            // default do nothing
        }

        // Create data object and insert into database
        [Obsolete("'InsertNewDataObject' have to be used instead of")]
        protected T CreateAndInsertDataObject<T>(params object[] data) where T : class, IDbDataObject
        {
            var initialValues = ConvertDataToIntialValuesAndCheckID(data);
            // InsertNewDataObject calls this hook again, so on this path an override runs twice
            // and must give the same result when repeated.
            CorrectIDValueBeforeInsert(initialValues);

            return InsertNewDataObject<T>(initialValues);
        }

        /// <summary>
        /// The array is one slot per table column, so ConvertToPOD can place values by column
        /// index. Every slot except 0 stays null.
        /// </summary>
        protected virtual object[] CreateDefaultPOD()
        {
            object[] newData = new object[MetaData.Table.Columns.Length];

            newData[0] = 0; // New object rquest to create ID
            return newData;
        }

        /// <summary>
        /// Inverse of CreateObjectDictionary. Each entry is written to the slot of its column
        /// index, and columns missing from the dictionary keep the defaults. For example, {"ID":
        /// 12, name of column 2: "x"} gives [12, null, "x", null, ...]. Null values give the
        /// default array.
        /// </summary>
        protected virtual object[] ConvertToPOD(IDictionary<string, object> values)
        {
            // get default plain object data (POD)
            var newData = CreateDefaultPOD();
            if (values != null)
            {
                var metaData = MetaData;
                foreach (KeyValuePair<string, object> pair in values)
                {
                    newData[metaData.Table.ColumnIndexFast(pair.Key)] = pair.Value;
                }
            }
            // return result
            return newData;
        }

        /// <summary>
        /// Edits the caller's dictionary in place. Long values in the compatibility columns become
        /// int, and an existing SyncVersion entry is overwritten with the sync-version manager's
        /// current version. If metadata gives no column list (including metadata that isn't
        /// IDbRecordMetaData), it returns early and SyncVersion is left as given.
        /// </summary>
        private void PrepareDataBeforeInsert(IDictionary<string, object> values)
        {
            int[] convertColumns = (this.MetaData as IDbRecordMetaData)?.Compatibility_GetLongToIntColumns();
            if (convertColumns == null)
                return;

            var longValues = convertColumns.Select(MetaData.Table.ColumnName)
                                           .Where(columnName => values.ContainsKey(columnName) && values[columnName] != null && values[columnName] is long);
            foreach (string columnName in longValues)
                values[columnName] = (int)(long)values[columnName];

            if (values.ContainsKey("SyncVersion"))
                values["SyncVersion"] = ((IDbManagersProvider)this.NextDB).SyncVersionManager.Version;
        }

        /// <summary>
        /// Same long-to-int narrowing as PrepareDataBeforeInsert, applied to a copy of a read-only
        /// object. This path needs MetaData to be IDbRecordMetaData and every listed column to be a
        /// key of the dictionary, because values are read through the indexer.
        /// </summary>
        protected virtual IDictionary<string, object> GetDataAsDictionaryCorrected(IReadonlyDataObject roDataObject)
        {
            var values = roDataObject.AsDictionary();

            int[] convertColumns = (this.MetaData as IDbRecordMetaData).Compatibility_GetLongToIntColumns();
            if (convertColumns != null)
            {
                var table = this.MetaData.Table;
                var intValuesKeys = convertColumns.Select(table.ColumnName)
                                           .Where(columnName => values[columnName] != null && values[columnName] is long);
                foreach (string columnName in intValuesKeys)
                    values[columnName] = (int)(long)values[columnName];
            }

            return values;
        }

        /// <summary>
        /// Subclass factory that wraps a provider row. Only GenerateDbDataObjectForIDataObject
        /// calls it, and that method caches the result.
        /// </summary>
        protected abstract IDbDataObject CreateDbDataObject(IDataObject ido);
        protected abstract IDbDataObjectMetaData MetaData { get; }

        // Create data object and insert into database
        protected T InsertNewDataObject<T>(IDictionary<string, object> values) where T : class, IDbDataObject
        {
            // Order: ID hook, Saving, provider insert, history record, Saved, triggers, PostSaved.
            // The array form of the values is built lazily, at most once, and only when some step
            // needs it. Every event step and the triggers run only outside an import or while
            // syncing. Triggers are also skipped while CommandManager.Executing is true.
            CorrectIDValueBeforeInsert(values);
            // notify about save event

            object[] newData = null;
            // No record exists yet, so Saving gets null for the object and for old data. Its
            // new-data dictionary is rebuilt from the full array. When values had no ID, that
            // dictionary holds 0 under the first column's name.
            if (HaveOnSavingToBeCalled && (!this.Importing || this.Syncing))
            {
                newData = ConvertToPOD(values);
                this.OnSaving(null, null, newData, null, this.CreateObjectDictionary(newData));
            }

            // Null when the provider reports the data unavailable. Every later step is then
            // skipped, but listeners have already received Saving.
            var dbDO = CreateObjectWithInitialValues(values);
            if (dbDO != null)
            {
                // History is recorded before any Saved or PostSaved handler runs, and it is
                // recorded during imports too.
                HistoryCommandRecorder.Inserted(this, dbDO, HistoryCommandDescriptionBuilder);
                if (HaveOnSavedToBeCalled && (!this.Importing || this.Syncing))
                {
                    if (newData == null)
                        newData = ConvertToPOD(values);
                    this.OnSaved(dbDO, null, newData, null, this.CreateObjectDictionary(newData));
                }
                // Triggers get null old data and the full new array, and never run while a command
                // is executing.
                if (!CommandManager.Executing)
                {
                    if (!this.Importing || this.Syncing)
                    {
                        if (newData == null)
                            newData = ConvertToPOD(values);

                        dbDO.PerformTriggers(null, newData);                          
                    }
                }
                if (HaveOnPostSavedToBeCalled && (!this.Importing || this.Syncing))
                {
                    if (newData == null)
                        newData = ConvertToPOD(values);
                    this.OnPostSaved(dbDO, null, newData, null, this.CreateObjectDictionary(newData));
                }
            }

            // A null result stays null. A non-null record that isn't a T throws
            // InvalidCastException.
            return (T)dbDO;
        }
        #endregion;


        #region Getting of db data objects

        // Create new instance of data object with id of existing data with this id
        protected IDbDataObject CreateObjectWithID(int id)
        {
            // Has the provider create a row for a caller-chosen id, then reads it back by that
            // same id and wraps and caches it. Returns null when the provider reports the data
            // unavailable.
            IDbDataObject dbDO = null;
            try
            {
                DataProvider.CreateObjectWithID(id);
                var ido = DataProvider.GetObject(id);
                dbDO = GenerateDbDataObjectForIDataObject(ido);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return dbDO;
        }

        /// <summary>
        /// Create and read back happen in one provider call, and the dictionary is passed
        /// unchanged. InsertNewDataObject uses this, and a null result ends the insert.
        /// </summary>
        protected IDbDataObject CreateObjectWithInitialValues(IDictionary<string, object> data)
        {
            IDbDataObject dbDO = null;
            try
            {
                var ido = DataProvider.CreateAndReturnObjectWithData(data);
                dbDO = GenerateDbDataObjectForIDataObject(ido);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return dbDO;
        }

        // From IDbDataManager
        public IDbDataObject GetDataObject(int id)
        {
            IDbDataObject dbDO = null;

            int cacheKey = GetCacheKey(id);
            // A cache hit never touches the provider. On a miss the record is loaded and cached; a
            // missing or unavailable record gives null. A cached record whose row a rollback took
            // back (a cancelled import) counts as a miss.
            dbDO = _cache[cacheKey];
            // Only NextDbRecord entries are checked for the deleted state; any other cached record
            // type is returned as is.
            if ((dbDO as NextDbRecord)?.DataObject?.State == DataObjectState.Deleted)
                dbDO = null;
            if (dbDO == null)
            {
                try
                {
                    // When the provider returns null, nothing is cached and null is returned.
                    IDataObject dataObject = DataProvider.GetObject(id);
                    if (dataObject != null)
                    {
                        dbDO = GenerateDbDataObjectForIDataObject(dataObject);
                    }
                }
                catch (DataIsNotAvailableException e)
                {
                    HandleException(e);
                    dbDO = null;
                }
            }

            return dbDO;
        }

        protected IDbDataObject Get(IDataObject ido)
        {
            // Prefers the cached record for the row's id, narrowed to int, so callers share one
            // instance; only on a miss is a new wrapper built and cached. Unlike GetDataObject,
            // there is no deleted-state check.
            IDbDataObject dbDO = GetCached((int)ido.ID);
            if (dbDO == null)
            {
                dbDO = GenerateDbDataObjectForIDataObject(ido);
            }
            return dbDO;
        }

        protected T Get<T>(IDataObject ido)
        {
            // Same as Get but cast to T; a cached record of another type throws
            // InvalidCastException.
            IDbDataObject dbDO = GetCached((int)ido.ID);
            if (dbDO == null)
            {
                dbDO = GenerateDbDataObjectForIDataObject(ido);
            }
            return (T)dbDO;
        }

        // !! Used in Manager x NextDB
        protected IDbDataObject GetCached(int objID)
        {
            // A pure cache lookup that never calls the provider. Callers in this class treat a
            // null result as a miss.
            int cacheKey = GetCacheKey(objID);
            return _cache[cacheKey];
        }

        /// <summary>
        /// Always builds a new wrapper and adds it under the row's key, whether or not one is
        /// cached. Get and GetDataObject check the cache before calling it; Create,
        /// CreateObjectWithID and CreateObjectWithInitialValues don't.
        /// </summary>
        private IDbDataObject GenerateDbDataObjectForIDataObject(IDataObject dataObj)
        {
            int cacheKey = GetCacheKey((int)dataObj.ID);
            IDbDataObject result = CreateDbDataObject(dataObj);

            _cache.Add(cacheKey, result);
            return result;            
        }

        protected IList<int> GetIdOfObjectsByFilter(string whereClause, params object[] parameters)
        {
            IList<int> result = null;
            try
            {
                // Note: Sync and Importing tables will be handled by default
                //       anyway there is no Sync and importing can be run at same
                //       time, so database importing can simply use default table 
                //       and doesn't interlock with sync table
                var useMainDB = this.NextDB.Importing || this.NextDB.Syncing;
                // The provider returns long IDs, which are narrowed to int below.
                var objIDs = DataProvider.GetIdOfObjectsByFilter(whereClause, useMainDB, parameters);

                if (objIDs != null)
                {
                    result = objIDs.Select(lVal => (int)lVal).ToList();
                }
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            // A null from the provider and unavailable data both give an empty list, so callers
            // never get null.
            return result ?? new List<int>();
        }

        /// <summary>
        /// Always queries with the main-queue flag set.
        /// </summary>
        protected IList<T> GetObjectsByFilter<T>(string whereClause, params object[] parameters) where T : class, IDbDataObject
        {
            return GetObjectsByFilter<T>(true, whereClause, parameters);
        }

        /// <summary>
        /// For each match the provider first passes the id to the first delegate. That delegate
        /// adds the cached record and returns true on a hit, or returns false on a miss. Loaded
        /// rows reach the second delegate, which wraps and caches them. Results follow the
        /// provider's callback order. An ArgumentNullException is swallowed, and whatever was
        /// collected before it is returned. Unavailable data and ObjectDisposedException go to the
        /// notifyee.
        /// </summary>
        protected IList<T> GetObjectsByFilter<T>(bool useMainQueue, string whereClause, params object[] parameters)
            where T : class, IDbDataObject
        {
            var resultList = new List<T>();
            try
            {
                DataProvider.GetObjectsByFilter(useMainQueue,
                    id => {
                        var obj = GetCached((int)id);
                        if (obj != null)
                        {
                            resultList.Add((T)obj);
                            return true;
                        }
                        return false;
                    },
                    ido => resultList.Add(Get<T>(ido)),
                    whereClause, parameters);
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }
            catch (ObjectDisposedException e) { HandleException(e); }

            return resultList;
        }

        /// <summary>
        /// The same cache-first delegates as GetObjectsByFilter, over a window of startIndex and
        /// count instead of a filter. Only ArgumentNullException and unavailable data are caught
        /// here.
        /// </summary>
        protected IList<T> GetObjectsRange<T>(bool useMainQueue, long startIndex, long count) where T : class, IDbDataObject
        {
            var resultList = new List<T>();
            try
            {
                DataProvider.GetObjectsRange(useMainQueue,
                    id => {
                        var obj = GetCached((int)id);
                        if (obj != null)
                        {
                            resultList.Add((T)obj);
                            return true;
                        }
                        return false;
                    },
                    ido => resultList.Add(Get<T>(ido)),
                    startIndex, count);
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }

            return resultList;
        }

        /// <summary>
        /// Applies the filter and the window together, with the same delegates and caught
        /// exceptions as GetObjectsRange.
        /// </summary>
        protected IList<T> GetObjectsRangeByFilter<T>(bool useMainQueue, long startIndex, long count, string whereClause, params object[] parameters)
            where T : class, IDbDataObject
        {
            var resultList = new List<T>();
            try
            {
                DataProvider.GetObjectsRangeByFilter(useMainQueue,
                    id => {
                        var obj = GetCached((int)id);
                        if (obj != null)
                        {
                            resultList.Add((T)obj);
                            return true;
                        }
                        return false;
                    },
                    ido => resultList.Add(Get<T>(ido)),
                    startIndex, count, whereClause, parameters);
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }

            return resultList;
        }

        /// <summary>
        /// Uses the multi-row query and overwrites result on each delivery, so with several matches
        /// the last one delivered wins. With no match it returns default(T), which is null.
        /// </summary>
        protected T GetObjectByFilter<T>(string whereClause, params object[] parameters) where T : class, IDbDataObject
        {
            var result = default(T);
            try
            {
                DataProvider.GetObjectsByFilter(true,
                    id =>
                    {
                        var obj = GetCached((int)id);
                        if (obj != null)
                        {
                            result = (T)obj;
                            return true;
                        }
                        return false;
                    },
                    ido => result = Get<T>(ido),
                    whereClause, parameters);
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }

            return result;
        }

        /// <summary>
        /// -1 stands for no match and for unavailable data; otherwise the long id is narrowed to
        /// int.
        /// </summary>
        protected int GetObjectIdByFilter(string whereClause, params object[] parameters)
        {
            var result = -1;
            try
            {
                // NOTE: GetObjectIDByFilter will throw ArgumentNullException when object was not found (empty range)
                result = (int)DataProvider.GetObjectIDByFilter(whereClause, parameters);
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }
            return result;
        }

        /// <summary>
        /// 0 for an empty result, an ArgumentNullException or unavailable data.
        /// </summary>
        protected long GetNumberOfObjectsByFilter(string whereClause, params object[] parameters)
        {
            var count = 0L;
            try
            {
                count = DataProvider.GetNumberOfObjectsByFilter(whereClause, parameters);
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }
            return count;
        }

        /// <summary>
        /// Each linked id is resolved through the manager registered for objectLinkTableID, not
        /// through this manager, so T must be that table's record type. Returns null, not an empty
        /// list, when ArgumentNullException or unavailable data occurs.
        /// </summary>
        protected IList<T> GetObjectsLinkedToMediaFile<T>(long mediaFileID, long objectLinkTableID)
        {
            IList<T> objects = null;
            try
            {
                objects = DataProvider.GetObjectsIDLinkedToMediaFile (mediaFileID, objectLinkTableID)
                                        .Select (id => (T)((IDbManagersProvider)this.NextDB).ManagerByID((TableID)objectLinkTableID).GetDataObject((int)id))
                                        .ToList();
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }                   
                 
            return objects;
        }

        /// <summary>
        /// Like the two-argument overload, but the link table name is also passed to the provider.
        /// </summary>
        protected IList<T> GetObjectsLinkedToMediaFile<T> ( long mediaFileID, long objectLinkTableID, string objectLinkTableName )
        {
            IList<T> objects = null;
            try
            {
                objects = DataProvider.GetObjectsIDLinkedToMediaFile (mediaFileID, objectLinkTableID, objectLinkTableName)
                                        .Select (id => (T)((IDbManagersProvider)this.NextDB).ManagerByID ((TableID)objectLinkTableID).GetDataObject ((int)id))
                                        .ToList ();
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException (e); }

            return objects;
        }

        // VELBELIO.Data.DB.CachedDbDataManager.GetLinkedObject()
        public IList<T> GetObjectsLinkedToTag<T>(long tagID, long objectLinkTableID)
        {
            // The provider returns loaded rows, which go through Get, so cached instances are
            // reused. The result is null when the provider returns null or fails.
            IList<T> objects = null;
            try
            {
                var lst = DataProvider.GetObjectsLinkedToTag(tagID, objectLinkTableID);
                if (lst != null)
                {
                    objects = lst.Select(ido => (T) this.Get(ido)).ToList();
                }
            }
            catch (ArgumentNullException) { }
            catch (DataIsNotAvailableException e) { HandleException(e); }

            return objects;
        }




        #endregion

        #region Events
        // From IDataObjectManager
        public event EventHandler<DataEventArgs> Saving;
        public event EventHandler<DataEventArgs> Saved;
        public event EventHandler<DataEventArgs> PostSaved;

        /// <summary>
        /// Only InsertNewDataObject checks these, so it builds arrays only when someone listens.
        /// Save and remove call the On methods regardless. Overrides can force the calls.
        /// </summary>
        protected virtual bool HaveOnSavingToBeCalled  => Saving != null;
        protected virtual bool HaveOnSavedToBeCalled   => Saved  != null;
        protected virtual bool HaveOnPostSavedToBeCalled => PostSaved != null;

        /// <summary>
        /// Copies the delegate to a local so an unsubscribe between the null check and the call
        /// can't null it. Only DataIsNotAvailableException from a handler is caught; any other
        /// exception propagates to the save, insert or remove that raised the event.
        /// </summary>
        protected virtual void OnSaving(DataEventArgs e)
        {
            EventHandler<DataEventArgs> saving = Saving;
            if (saving != null)
            {
                try { saving(this, e); }
                catch (DataIsNotAvailableException e1) { HandleException(e1); }
            }
        }

        /// <summary>
        /// Same pattern as OnSaving.
        /// </summary>
        protected virtual void OnSaved(DataEventArgs e)
        {
            EventHandler<DataEventArgs> saved = Saved;
            if (saved != null)
            {
                try { saved(this, e); }
                catch (DataIsNotAvailableException e1) { HandleException(e1); }
            }
        }

        /// <summary>
        /// Same pattern as OnSaving.
        /// </summary>
        protected virtual void OnPostSaved(DataEventArgs e)
        {
            EventHandler<DataEventArgs> postSaved = PostSaved;
            if (postSaved != null)
            {
                try { postSaved(this, e); }
                catch (DataIsNotAvailableException e1) { HandleException(e1); }
            }
        }

        #endregion

        #region Cache     

        /// <summary>
        /// Override to map ids to cache keys. Every id-based cache access here goes through this
        /// method; OnEndImporting walks the stored keys directly.
        /// </summary>
        protected virtual int GetCacheKey(int id)
        {
            // we have migrated a backend from a 32bit link based id ( row id + link multiplier) to a 64bit link based id ( row id + link multiplier) for all objects except object links, so no more disguising of id implemented
            return id;
        }

        /// <summary>
        /// After the flush, reads go back to the provider for records no longer in the cache.
        /// </summary>
        protected void ClearCache()
        {
            _cache.Flush (true);
        }

        #endregion


        // From IDbDataManager
        public bool Importing => this.NextDB.Importing;

        // From IDbDataManager
        // VELBELIO.Data.DB.IDbDataManager
        protected virtual IDictionary<string, object> GetValuesFromDbDataObject(IDbDataObject dataObject, IDictionary<string, object> initialValues = null, bool afterSave = true)
        {
            // initialValues and afterSave are ignored here; the record's current values are
            // returned. A record that isn't a NextDbRecord throws InvalidCastException.
            var nextDbRecord = (NextDbRecord)dataObject;
            return nextDbRecord.AsDictionary();
        }

        // From IDbDataManager
        public IDbDataObject InsertDataObject(object[] data)
        {
            // Every exception type is caught, not only unavailable data, and null is returned
            // after reporting. This path drops a non-positive ID but skips
            // PrepareDataBeforeInsert.
            IDbDataObject nextDbRecord = null;
            try
            {
                nextDbRecord = InsertNewDataObject<IDbDataObject>(ConvertDataToInitialValues(data));
            }
            catch (Exception e) { HandleException(e); }
            return nextDbRecord;
        }

        // From IDbDataManager
        public IDbDataObject InsertDataObject(IDictionary<string, object> data)
        {
            // Round trip through an array. Prepare mutates the caller's dictionary, ConvertToPOD
            // fills in defaults, and ConvertDataToInitialValues rebuilds a full dictionary without
            // a non-positive ID. So a dictionary naming one column reaches the provider with every
            // column, null for the unnamed ones, and no ID. Exceptions aren't caught here.
            PrepareDataBeforeInsert(data);
            var initialValues = ConvertDataToInitialValues(ConvertToPOD(data));
            return InsertNewDataObject<IDbDataObject>(initialValues);
        }


        // From IDbDataManager
        public bool RemoveDataObject(IDbDataObject dataObject)
        {
            // Returns false without side effects when the database is read-only or the object
            // isn't a NextDbRecord.
            if (((IDbManagersProvider)this.NextDB).IsReadOnly)
                return false;

            var nextDbRecord = dataObject as NextDbRecord;
            if (nextDbRecord == null)
            {
                return false;
            }

            object[] newData = null;
            DataEventArgs args = null;

            // Saving receives the current values as old data and null as new data, with a delete
            // description when a builder exists.
            if (!this.Importing || this.Syncing)
            {
                var dataBefoeRemove = GetValuesFromDbDataObject(dataObject);
                newData = ConvertToPOD(dataBefoeRemove);
                var commandDescription = HistoryCommandDescriptionBuilder?.GetDescriptionForDelete(dataObject, newData, dataBefoeRemove);
                args = new DataEventArgs(dataObject, newData, null, dataBefoeRemove, null, commandDescription?.Title, commandDescription?.Description);
                OnSaving(args);
            }
            // Captured before links are cut and before the row is removed.
            var valuesBeforeRemove = HistoryCommandRecorder.BeforeRemove(this, dataObject);
            // Remove  links to this object
            RemoveLinksToObject(dataObject);

            // Rows in other tables that point here have already been removed or cleared by this
            // point, even if the removal below fails.
            var cacheKey = GetCacheKey(dataObject.ID);

            var res = true;
            try
            {
                nextDbRecord.DataObject.Remove(); //throws DataIsNotAvailableException
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                res = false;
            }

            // Success order: uncache, record history, run triggers, then Saved and PostSaved, then
            // dispose.
            if (res)
            {
                _cache.Remove(cacheKey);               
                HistoryCommandRecorder.Removed(this, dataObject, valuesBeforeRemove, HistoryCommandDescriptionBuilder);

                if (!CommandManager.Executing)
                {
                    if (!this.Importing || this.Syncing)
                    {
                        // Triggers get the pre-removal array as old data and null as new data.
                        dataObject.PerformTriggers(newData, null);
                        // When triggers run, the args are rebuilt from values read after removal,
                        // so Saved and PostSaved see those values. Otherwise they reuse the args
                        // built for Saving.
                        var dataAfterRemove = GetValuesFromDbDataObject(dataObject);
                        newData = ConvertToPOD(dataAfterRemove);
                        var commandDescription = HistoryCommandDescriptionBuilder?.GetDescriptionForDelete(dataObject, newData, dataAfterRemove);
                        args = new DataEventArgs(dataObject, newData, null, dataAfterRemove, null, commandDescription?.Title, commandDescription?.Description);
                    }
                }
                if (!this.Importing || this.Syncing)
                {
                    OnSaved(args);
                    OnPostSaved(args);
                }

                // The caller's object is disposed if disposable, so it must not be used after a
                // successful remove.
                if (dataObject is IDisposable)
                {
                    ((IDisposable)dataObject).Dispose();
                }
            }
            // False means blocked, not a NextDbRecord, or unavailable data; in the last case
            // Saving has already fired, but no later event.
            return res;
        }


        // From IDbDataManager
        public bool SaveDataObject(IDbDataObject dataObject)
        {
            if (((IDbManagersProvider)this.NextDB).IsReadOnly)
                return false;

            var nextDbRecord = dataObject as NextDbRecord;
            if (nextDbRecord == null)
            {
                return false;
            }

            // So false also covers an unchanged record, not only a refused or failed save.
            if (!nextDbRecord.DataObject.HasChanges)
            {
                // not dirty, nothing to do
                return false;
            }

            object[] newData = null;
            IDictionary<string, object> dataAfterSave = null;
            // The record's current, edited values become the new data; during a plain import both
            // arrays stay null.
            if (!Importing || this.Syncing)
            {
                dataAfterSave = GetValuesFromDbDataObject(dataObject);
                newData = ConvertToPOD(dataAfterSave);
            }

            object[] dataBeforeSave = null;
            IDictionary<string, object> dataBeforeSaveDictionary = null;

            //if NextDB.Importing then tables not get actual lantest data posted to queue, but continue to send to syncing queue
            if (!Importing || this.Syncing)
            {
                // Old data comes from the provider's pre-change copy of the row, with
                // compatibility columns narrowed to int.
                var dataBeforeSaveIDO = DataProvider.GetObjectBeforeChanges(nextDbRecord.DataObject);
                dataBeforeSaveDictionary = GetDataAsDictionaryCorrected(dataBeforeSaveIDO);
                dataBeforeSave = ConvertToPOD(dataBeforeSaveDictionary);

                // notify about save event
                OnSaving(dataObject, dataBeforeSave, newData, dataBeforeSaveDictionary, dataAfterSave);
            }

            var res = true;
            try
            {
                nextDbRecord.DataObject.Save(); //throws DataIsNotAvailableException               
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                res = false;
            }

            if (res)
            {
                // During a plain import history gets null old and new dictionaries, since they
                // were filled only outside imports or while syncing.
                HistoryCommandRecorder.Saved(this, dataObject, dataBeforeSaveDictionary, dataAfterSave, HistoryCommandDescriptionBuilder);
                // 9/22/16: Extra save handlers were being invoked here that were unecessary, therefore there would be a higher user intervention
                if (nextDbRecord.ShouldSaveHandlersBeInvoked)
                {
                    // Per-record handlers run before the manager's Saved event and don't depend on
                    // the importing state.
                    var eventArgs = new DataEventArgs(dataObject, dataBeforeSave, newData, dataBeforeSaveDictionary, dataAfterSave);
                    nextDbRecord.InvokeSaveHandlers(nextDbRecord, eventArgs);
                }

                if (!this.Importing || this.Syncing)
                {
                    // This overload also attaches a history description when not importing.
                    OnSaved(dataObject, dataBeforeSave, newData, dataBeforeSaveDictionary, dataAfterSave);
                }

                if (!CommandManager.Executing)
                {
                    if (!this.Importing || this.Syncing)
                    {
                        dataObject.PerformTriggers(dataBeforeSave, newData);
                    }
                }

                // notify about post save event
                if (!this.Importing || this.Syncing)
                {
                    OnPostSaved(dataObject, dataBeforeSave, newData, dataBeforeSaveDictionary, dataAfterSave);
                }
            }
            return res;
        }

        /// <summary>
        /// Set by callers. When true, events and triggers run even while NextDB.Importing is true.
        /// It is distinct from NextDB.Syncing, which GetIdOfObjectsByFilter reads.
        /// </summary>
        public bool Syncing { get; set; }

        // VELBELIO.Data.DB.DbDataManager.OnSaving
        protected void OnSaving(IDbDataObject obj, object[] oldData, object[] newData, IDictionary<string, object> oldDataDictionary, IDictionary<string, object> newDataDictionary)
        {
            // No history description is attached here, unlike OnSaved.
            DataEventArgs e = new DataEventArgs(obj, oldData, newData, oldDataDictionary, newDataDictionary);
            OnSaving(e);
        }

        // VELBELIO.Data.DB.DbDataManager.OnSaved
        protected virtual void OnSaved(IDbDataObject obj, object[] oldData, object[] newData, IDictionary<string, object> oldDataDictionary, IDictionary<string, object> newDataDictionary)
        {
            // The description is skipped whenever Importing is true, even while Syncing, so synced
            // saves carry a null title and description.
            IVelbelioHistoryCommandDesc cmdDesc = null;
            if (!Importing)
            {
                cmdDesc = GetDescriptionForObjectSaveOperation(obj, oldData, newData, oldDataDictionary, newDataDictionary);
            }

            DataEventArgs e = new DataEventArgs(obj, oldData, newData, oldDataDictionary, newDataDictionary, cmdDesc?.Title, cmdDesc?.Description);
            OnSaved(e);
        }

        // VELBELIO.Data.DB.DbDataManager.OnPostSaved
        protected void OnPostSaved(IDbDataObject obj, object[] oldData, object[] newData, IDictionary<string, object> oldDataDictionary, IDictionary<string, object> newDataDictionary)
        {
            // Like OnSaving, carries no history description.
            DataEventArgs e = new DataEventArgs(obj, oldData, newData, oldDataDictionary, newDataDictionary);
            OnPostSaved(e);
        }


        // Remove all links to object being removed from object storage
        private void RemoveLinksToObject(IDbDataObject dataObject)
        {
            // Each non-null Link entry names another table with a column pointing at this object,
            // and that table's manager is found by its link table ID.
            for (int i = 0; i < dataObject.Link.Length; ++i)
            {
                DbLink dbLink = dataObject.Link[i];
                if (dbLink != null)
                {
                    IDbDataManager dataMan = ((IDbManagersProvider)this.NextDB).ManagerByID((TableID) dbLink.DataObject.Table.LinkTableID);

                    //tuple item 1 contains string representation of sqlfilter, item 2: contains the params
                    Tuple<string, object[]> sqlFilter = null;
                    // A LinkID column is matched together with the next column, compared to this
                    // table's LinkTableID. For example, with LinkID at column 4 and LinkTableID 7,
                    // the filter is column 4 = this ID AND column 5 = 7.
                    if (dbLink.DataObject.Table.Columns[dbLink.ColumnIndex].Name.Equals("LinkID"))
                    {
                        sqlFilter = SqlFilterFromColumnValuesFilter(dbLink.DataObject,
                                                                    new[] { new KeyValuePair<int, object>(dbLink.ColumnIndex, dataObject.ID),
                                                                            new KeyValuePair<int, object>(dbLink.ColumnIndex + 1, dataObject.Table.LinkTableID) });
                    }
                    else
                    {
                        sqlFilter = SqlFilterFromColumnValuesFilter(dbLink.DataObject,
                                                                    new[] { new KeyValuePair<int, object>(dbLink.ColumnIndex, dataObject.ID) });
                    }
                    // The cast requires the linked table's manager to derive from DbDataManager.
                    IList<IDbDataObject> linksFrom = ((DbDataManager)dataMan).GetObjectsByFilter<IDbDataObject>(sqlFilter.Item1, sqlFilter.Item2);

                    foreach (IDbDataObject linkFrom in linksFrom)
                    {
                        // Remove deletes the linking row; otherwise the link column is set to null
                        // and the row is saved.
                        if (dbLink.LinkRemove == LinkRemove.Remove)
                        {
                            linkFrom.Remove();
                        }
                        else
                        {
                            ((NextDbRecord)linkFrom).SetData(dbLink.ColumnIndex, null);
                            linkFrom.Save();
                        }
                    }
                }
            }
        }

        // Selects data object by array of ColumnIndex - Value pairs
        // Similar to this is IDataobject's method 'do{.}.Table.SelectFastTyped(filter, order)' but works only with metaData and translates names to index internaly        
        protected static Tuple<string, object[]> SqlFilterFromColumnValuesFilter<T>(IDbDataObjectMetaData metaData, KeyValuePair<int, T>[] columnValues)
        {
            // Column indexes become names from metaData, and values become positional ? parameters
            // in the same order. [(2, 5), (3, "a")] gives "<name of column 2> = ? AND <name of
            // column 3> = ?" with {5, "a"}. Names go into the clause unquoted. Null or empty input
            // gives an empty clause and no parameters.
            if (columnValues != null && columnValues.Length > 0)
            {
                var strBuilder = new StringBuilder();
                var paramArray = new object[columnValues.Length];
                int i = 0;
                foreach (var keyValuePair in columnValues)
                {
                    if (strBuilder.Length > 0)
                    {
                        strBuilder.Append(" AND ");
                    }                    
                    var colName = metaData.Table.Columns[keyValuePair.Key].Name;

                    strBuilder.AppendFormat("{0} = ?", colName); //select * from items where a = ? and b = ?
                    paramArray[i++] = keyValuePair.Value;
                }

                return Tuple.Create(strBuilder.ToString(), paramArray);
            }
            return Tuple.Create("", new object[] {});
        }

        // Selects data object by array of ColumnName - Value pairs
        protected static Tuple<string, object[]> SqlFilterFromColumnValuesFilter(params KeyValuePair<string, object>[] columnValues)
        {
            // Same as the index version, but keys are already column names and go into the clause
            // as written.
            if (columnValues != null && columnValues.Length > 0)
            {
                var strBuilder = new StringBuilder();
                var paramArray = new object[columnValues.Length];
                int i = 0;
                foreach (var keyValuePair in columnValues)
                {
                    if (strBuilder.Length > 0)
                    {
                        strBuilder.Append(" AND ");
                    }                    
                    strBuilder.AppendFormat("{0} = ?", keyValuePair.Key); //select * from items where a = ? and b = ?
                    paramArray[i++] = keyValuePair.Value;
                }               

                return Tuple.Create(strBuilder.ToString(), paramArray);
            }
            return Tuple.Create("", new object[] {});
        }

        // VELBELIO.Data.DB.DbDateManager
        internal IList<IDbDataObject> GetAll(IDbDataObjectMetaData metaData, KeyValuePair<int, object>[] columValuesFilter)
        {
            // Reads through GetObjectsByFilter, so it is cache-first and uses the main-queue flag.
            return GetAll<IDbDataObject>(metaData, columValuesFilter) ?? new List<IDbDataObject>();
        }

        // Return all DB objects by filter defined with metaData             
        protected IList<T> GetAll<T>(IDbDataObjectMetaData metaData, KeyValuePair<int, object>[] columValuesFilter) where T : class, IDbDataObject
        {
            var filter = SqlFilterFromColumnValuesFilter(metaData, columValuesFilter);
            return GetObjectsByFilter<T>(filter.Item1, filter.Item2);
        }

        // Return all DB objects by filter defined with parameter result            
        protected IList<T> GetAll<T>(params KeyValuePair<string, object>[] columValuesFilter) where T : class, IDbDataObject
        {
            var filter = SqlFilterFromColumnValuesFilter(columValuesFilter);
            return GetObjectsByFilter<T>(filter.Item1, filter.Item2);
        }


        /// <summary>
        /// Resolves the target through the manager for the link's table id, so the record can
        /// belong to another table. Returns null when no manager is registered for that id.
        /// </summary>
        public IDbDataObject GetLinkedObject(IDbLinkObject linkObject)
        {
            IDbDataManager dataman = ((IDbManagersProvider)_nextDB).ManagerByID((TableID)linkObject.TableId);
            if (dataman == null)
            {
                return null;
            }
            return dataman.GetDataObject(linkObject.LinkId);
        }

        // Adjuct media counters in lazilly linked objects by step
        protected void AdjustLinkedMediaCounters(IDbMediaCounter mediaCounter, int step)
        {
            // Adds step to every up-linked counter, saves it, then recurses into that counter's
            // own up-links. For a chain A→B→C with step 1, B and C each rise by 1. A counter
            // reachable by two paths is adjusted once per path. There is no visited set, so the
            // up-link graph must be acyclic. A negative step decrements.
            if (step == 0)
            {
                return;
            }

            foreach (var lazyBoundCounter in mediaCounter.UpLinkedMediaCounterObjects)
            {
                if (lazyBoundCounter != null)
                {                    
                    // Each counter is saved before its own up-links are visited.
                    lazyBoundCounter.MediaIndirectlyLinkedCount += step;
                    ((IDbDataObject) lazyBoundCounter).Save();

                    // Recurcylvely
                    AdjustLinkedMediaCounters(lazyBoundCounter, step);
                }
            }
        }
        #region Max SyncVersion, UpdateDate

        /// <summary>
        /// Falls back to the Unix epoch in UTC when the provider reports unavailable data; other
        /// exceptions propagate.
        /// </summary>
        internal DateTime GetMaxDateTime(string columnName)
        {
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            try
            {
                dt = DataProvider.GetMaxDateTime(columnName);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return dt;
        }

        /// <summary>
        /// 0 when the provider reports unavailable data.
        /// </summary>
        internal long GetMaxVersion()
        {
            long maxVersion = 0;
            try
            {
                maxVersion = DataProvider.GetMaxSyncVersion();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return maxVersion;
        }

        #endregion


        #region Sync

        // For syncing
        // VELBELIO.Data.DB.DbDateManager
        public IList<IDbDataObject> GetUpdatedObjects(DateTime begin, DateTime end)
        {
           // Both bounds are inclusive, so an object updated exactly at end is included.
           return GetObjectsByFilter<IDbDataObject>("UpdateDate >= ? AND UpdateDate <= ?", begin, end); 
        }

        public IList<int> GetUpdatedObjectsId(DateTime begin, DateTime end)
        {
            return GetIdOfObjectsByFilter("UpdateDate >= ? AND UpdateDate <= ?", begin, end);            
        }

        public IList<int> GetCreatedObjectsIdBetweenUpdateDates(DateTime begin, DateTime end)
        {
            // begin is passed twice: once for CreateDate > begin and once as the lower UpdateDate
            // bound. Only rows created after begin and updated within [begin, end] match.
            return GetIdOfObjectsByFilter("CreateDate > ? AND UpdateDate >= ? AND UpdateDate <= ?", begin, begin, end);
        }

        public IList<int> GetUpdatedObjectsIdBetweenSyncVersions(long begin, long end)
        {
            // Half-open range, with begin excluded and end included, so (0, 10) followed by (10,
            // 20) never returns a row twice.
            return GetIdOfObjectsByFilter("SyncVersion > ? AND SyncVersion <= ?", begin, end);
        } 

        #endregion

        #region enumerator            


        // From IDbDataManager
        internal Task<SortedList<T>> GetSortedList<T>(IEnumerable<SortDescriptor> sortDesc, Func<IDataObject, T> dbObjectAccessor, Func<int, T> chachedDbObjectAccessor) where T : IDbDataObject
        {
            // Runs after the provider's sort task. A fault is rethrown as its inner exception, so
            // the returned task carries one level of wrapping. The notifyee is read when the
            // continuation runs, not when this method is called.
            return DataProvider.GetSorted(sortDesc).ContinueWith(t => 
            {
                if (t.Status == TaskStatus.Faulted) throw t.Exception.InnerException;
                return new SortedList<T>(t.Result, new AccessorsDbObjectProvider<T>(dbObjectAccessor, chachedDbObjectAccessor), GetExceptionNotifyee());
            });           
        }

        // From IDbDataManager
        internal Task<SearchableList> GetSearchableSortedList<SearchableList, T>(IEnumerable<SortDescriptor> sortDesc, Func<IUpdatableSortedDataProvider, SearchableList> listCreator)
            where SearchableList : SortedList<T> where T : IDbDataObject
        {
            // 'list' object's parameterized constructor expects IUpdatableSortedDataProvider and creates object, we call it from continuewith func
            return DataProvider.GetSorted(sortDesc).ContinueWith(t =>
            {
                // Same fault handling as GetSortedList; listCreator builds the list from the
                // provider's result.
                if (t.Status == TaskStatus.Faulted) throw t.Exception.InnerException;
                return listCreator(t.Result);
            });            
        }

        public IEnumerable<IDbDataObject> EnumerateAllObjects()
        {
            // Rows pass through Get, so cached records are reused and new ones are cached.
            return new DbObjectsEnumerable<IDbDataObject>(
                DataProvider.EnumerateAllObjects(false, null),
                ido => Get(ido));                
        }

        protected void FilterAndProcess<T>(Action<T> action, string sqlFilter, params object[] parameters) where T : class, IDbDataObject
        {
            try
            {
                // The action runs inside the provider call, so an unavailable-data error thrown by
                // the action is caught and reported too.
                DataProvider.FilterAndProcess(ido => action((T) Get(ido)), sqlFilter, parameters);                          
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
        }

        protected IList<T> GetAll<T>()
        {
            // Loads every row into a list, caching each record. A record that isn't a T throws
            // InvalidCastException.
            return EnumerateAllObjects().Select(dbDO => (T)dbDO).ToList();
        }

        public IList<IDbDataObject> GetAll()
        {
            return GetAll<IDbDataObject>();
        }

        #endregion

        #region Others methods

        public bool IsIdPresentAmongLinkedToTag(long tagID, long objectLinkTableID, long objectID)
        {
            bool result = false;
            try
            {
                // False doubles as the result when the provider reports unavailable data.
                result = DataProvider.IsIdPresentAmongObjectsLinkedToTag(tagID, objectLinkTableID, objectID);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return result;
        }

        /// <summary>
        /// Checks whether db has object with specified id
        /// </summary>
        /// <param name="id">id of an object</param>
        /// <returns></returns>
        public bool ContainsObject(int id)
        {
            bool result = false;
            try
            {
                // Asks the provider directly; the cache isn't consulted.
                result = DataProvider.ContainsObject(id);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return result;
        }

        #endregion

        #region Monitoring & Exception handling

        // From IDbDataManager
        public void BeginImporting()
        {
            // The provider is switched to direct-access creation before the subclass hook runs.
            DataProvider.CreateObjectWithDirectAccessMode = true;

            OnBeginImporting();
        }

        // From: IDbDataManager
        // VELBELIO.Data.DB.DbDataManager
        public void EndImporting(bool bCanceled = false)
        {
            // Cleared before OnEndImporting, which reads this flag, so cached records get
            // unsaved-change tracking turned back on.
            DataProvider.CreateObjectWithDirectAccessMode = false;

            OnEndImporting(bCanceled);
        }

        // VELBELIO.Data.DB.DbDataManager
        protected virtual void OnBeginImporting()
        {
        }

        // VELBELIO.Data.DB.DbDataManager
        protected virtual void OnEndImporting(bool bCanceled = false)
        {
            // Walks every cached key and skips entries that aren't NextDbRecord or have no data
            // object.
            foreach (var key in _cache.GetKeys())
            {
                var nextDbRecord = _cache[key] as NextDbRecord;
                if (nextDbRecord != null && nextDbRecord.DataObject != null)
                {
                    nextDbRecord.DataObject.IsTrackUnsavedChangesEnable = !DataProvider.CreateObjectWithDirectAccessMode;
                }
            }
        }

        /// <summary>
        /// Receiver for reported errors. Until SetExceptionNotifyee is called, HandleException
        /// drops every error without a trace.
        /// </summary>
        private IExceptionNotifyee _exceptionNotifyee;
        protected void HandleException(Exception exception)
        {
            if (exception == null || _exceptionNotifyee == null)
                return;

            _exceptionNotifyee.HandleException(exception);
        }

        // From IDbDataManager
        public void SetExceptionNotifyee(IExceptionNotifyee notifyee)
        {
            _exceptionNotifyee = notifyee;
        }

        // From IDbDataManager
        public IExceptionNotifyee GetExceptionNotifyee()
        {
            return _exceptionNotifyee;
        }

        // From IDbDataManager
        public void RegisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler)
        {
            // Loads the record through the cache or the provider and attaches the handler to its
            // OnSaveHandlers event. Nothing happens for an unknown id or a record that isn't a
            // NextDbRecord.
            var nextDbRecord = GetDataObject(objectID) as NextDbRecord;
            if (nextDbRecord != null)
                WeakEventManagerHelper.AddHandler<NextDbRecord, DataEventArgs>(nextDbRecord, "OnSaveHandlers", handler);
        }

        // From IDbDataManager
        public void UnregisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler)
        {
            // The handler is removed from whichever record GetDataObject returns now, which is the
            // registered instance only while that instance is still cached.
            var nextDbRecord = GetDataObject(objectID) as NextDbRecord;
            if (nextDbRecord != null)
                WeakEventManagerHelper.RemoveHandler<NextDbRecord, DataEventArgs>(nextDbRecord, "OnSaveHandlers", handler);
        }


        #endregion

        #region Handle exceptions version

        /// <summary>
        /// Reports DataIsNotAvailableException to the notifyee; any other exception propagates.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ExecWithHandleExceptions(Action action)
        {
            try
            {
                action();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// After reporting, returns defaultValue, which is default(T) unless given.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T ExecWithHandleExceptions<T>(Func<T> action, T defaultValue = default(T))
        {
            try
            {
                return action();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                return defaultValue;
            }
        }

        /// <summary>
        /// Same as the single-function version, with the argument forwarded to the function.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TResult ExecWithHandleExceptions<TParam, TResult>(Func<TParam, TResult> action, TParam param, TResult defaultValue = default(TResult))
        {
            try
            {
                return action(param);
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
                return defaultValue;
            }
        }

        #endregion
        
        // NOTE: This method is a part of support of slow memory releasing
        //       _cache is the only one place where IDbDataObject instances are placed,
        //       But instances of DbDataObject also can be held by IDataObject instances
        //       from provider's _IDataObjectCache which is sliding exipiration.
        //       This cache has overrided unsubscribe which implies the IDataObject can
        //       be released after some while of inactivity. But IDataObject instances holds
        //       instances of IDbDataObject with DataCopy member not released,
        //       which is not good for memory consumption.
        //       This his helper method is called from manager that support it to retrieve IDataObject from IDO cache
        //       without retrieving of it from table.        
        protected IDataObject GetIDOCached(long id)
        {
            // Set only while CleanCachedData fetches a row, so that fetch skips this lookup and
            // reads from the table.
            if (_disableIDOCache)
                return null;

            IDataObject ido = null;
            // Returns the IDataObject held by the cached record, if any; it never loads anything
            // itself.
            var dbrecord = GetCached((int)id) as NextDbRecord;
            if (dbrecord != null)
            {
                ido = dbrecord.DataObject;
            }
            return ido;
        }

        // Supplies IDataObjectProvider with GetIDOCached function
        protected virtual void OnProviderSetup(IDataObjectProvider idoProvder)
        {
            // Registers GetIDOCached as the provider's external cache lookup; it has no effect
            // until called for the provider in use.
            idoProvder.SetExternalCacheDelegate(GetIDOCached);
        }

        /// <summary>
        /// Picks the description by which dictionaries are present: both gives edit, old only gives
        /// delete, new only gives add, and neither gives null. Any exception from the builder is
        /// swallowed and gives null, so a failing description doesn't stop the save.
        /// </summary>
        private IVelbelioHistoryCommandDesc GetDescriptionForObjectSaveOperation(IDbDataObject obj, object[] oldData, object[] newData, IDictionary<string, object> oldDataDictionary, IDictionary<string, object> newDataDictionary)
        {
            try
            {
                // Edit
                if (oldDataDictionary != null && newDataDictionary != null)
                {
                    return HistoryCommandDescriptionBuilder?.GetDescriptionForEdit(obj, oldData, newData, oldDataDictionary, newDataDictionary);
                }
                // Remove
                else if (oldDataDictionary != null && newDataDictionary == null)
                {
                    return HistoryCommandDescriptionBuilder?.GetDescriptionForDelete(obj, oldData, oldDataDictionary);
                }
                // Add
                else if (oldDataDictionary == null && newDataDictionary != null)
                {
                    return HistoryCommandDescriptionBuilder?.GetDescriptionForAdd(obj, newData, newDataDictionary);
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Null unless overridden; descriptions are then null, and the value is passed unchanged to
        /// HistoryCommandRecorder.
        /// </summary>
        protected virtual IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }
        /// <summary>
        /// Set and cleared around the provider read in CleanCachedData; GetIDOCached returns null
        /// while it is set.
        /// </summary>
        [ThreadStatic]
        private bool _disableIDOCache;

        #region Tracking data objects

		public int ObjectsCount
		{
			get
			{
				try
				{
					// The provider's count is narrowed to int, and any exception gives 0.
					return (int)DataProvider.GetCount();
				}
				catch
				{ }
				return 0;
			}
		}

        // VELBELIO.Data.DB.DbDataManager.IDbDataManager.ForceCleanup()
        public void ForceCleanup()
        {
            // Only a cache that implements ISupportCleanup does anything here.
            if (_cache is ISupportCleanup cache)
            {
                cache.Cleanup();
            }
        }
        
        // From IDbDataManager.CleanCachedData
        // The objective is to release DbDataObject's _dataCopy and NOT TO BREAK CachedData cache subscription
        public void CleanCachedData(int idCached)
        {
            // Does nothing for an id that isn't cached.
            if (GetCached(idCached) is NextDbRecord dbrecord)
            {
                // Get a hard reference of dbrecord's inner IDataObject and supply data copy to built new DbDataObject
                dbrecord.ResetDataObject(id =>
                {
                    // The flag makes GetIDOCached return null, so the provider reads the row again
                    // instead of handing back the IDataObject being replaced.
                    this._disableIDOCache = true;   // Skip cache so fetch data from table directly
                    IDataObject ido = this.DataProvider.GetObject(id);
                    this._disableIDOCache = false;
                    return ido;
                });
            }
        }

        #endregion
    }
}
