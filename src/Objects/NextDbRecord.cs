/*
 * Base for table records that wrap a data-object row, mapping column indexes to the object's keys
 * and offering reads, writes, save, remove and trigger runs. Each subclass supplies GetMetaData,
 * whose table, links, triggers and long-to-int column list drive column lookups, value narrowing
 * and PerformTriggers. Reads normally go to the wrapped object. After ResetDataObject, the next
 * access through DataObject fetches a replacement by ID once and then keeps it. Save and
 * SaveWithoutTimeStamp hand the record to DbDataManager only while its state is Added, bracketed
 * by the OnBeginSaving and OnEndSaving hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{    
        
    public abstract class NextDbRecord : IDbDataObject, IDbDataObjectMetaData
    {
        public const string ColumnTitleID = "ID";

        /// <summary>
        /// Guard that stays set for the duration of PerformTriggers, so a nested call on the same
        /// record returns without running the triggers again.
        /// </summary>
        private bool _executingTriggers = false;
        private IDataObject _dbObj;
        /// <summary>
        /// True only while DbDataManager.SaveDataObject runs inside Save or SaveWithoutTimeStamp.
        /// It is reset in finally blocks, so an exception from the manager still leaves it false.
        /// </summary>
        private bool _saveOccurring = false;

        /// <summary>
        /// Must be realized in heirs.
        /// </summary>
        protected abstract IDbRecordMetaData GetMetaData();
        #region IDataObjectMetaData

        /// <summary>
        /// Returns the database table
        /// </summary>
        protected DbTable GetTable() { return GetMetaData().Table; }
        /// <summary>
        /// Returns the Links
        /// </summary>
        protected DbLink[] GetLink() { return GetMetaData().Link;}

        DbTable IDbDataObjectMetaData.Table
        {
            get { return GetTable(); }
        }
        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return GetLink(); }
        }

        #endregion


        #region Constructor and state

        internal NextDbRecord(IDataObject dbObj)
        {
            // A null data object throws VelbelioDbException. Reads go straight to the given object
            // until ResetDataObject is called.
            if (dbObj == null) throw new VelbelioDbException("Null dbObj parameter");
            this._dbObj = dbObj;
            // The record starts in direct mode; ResetDataObject later swaps this delegate for the
            // reloading one.
            this._dataObjAccessor = GetDataObject;
        }

        /// <summary>
        /// Strategy behind DataObject: either GetDataObject, which returns the held object, or
        /// UpdateAndGetDataObject, which reloads once.
        /// </summary>
        Func<IDataObject> _dataObjAccessor;
        internal IDataObject DataObject
        {
            get { return _dataObjAccessor(); }
        }
        /// <summary>
        /// Provider stored by ResetDataObject and called with the record ID on the next DataObject
        /// access. It is cleared right after that call.
        /// </summary>
        Func<int, IDataObject> _dfObjectProvider;
        /// <summary>
        /// Cleans original data object.
        /// </summary>
        internal void ResetDataObject(Func<int, IDataObject> dfObjectProvider)
        {
            _dfObjectProvider = dfObjectProvider;
            // Nothing is fetched here; the replacement is loaded lazily. Several resets before an
            // access overwrite the provider, so only the last one is called, and only once.
            _dataObjAccessor = UpdateAndGetDataObject;
        }
        IDataObject GetDataObject()
        {
            return _dbObj;
        }
        IDataObject UpdateAndGetDataObject()
        {
            // ID reads the current _dbObj, so the lookup key comes from the object being replaced;
            // for example, a record with ID 42 calls the provider with 42.
            _dbObj = _dfObjectProvider(ID);
            _dfObjectProvider = null;
            // Switching back to the direct accessor makes the reload a one-time step: later reads
            // return the new object without calling the provider.
            _dataObjAccessor = GetDataObject;
            return _dbObj;
        }

        #endregion

        #region Abstract Protected Methods

        public abstract IDbDataManager DbDataManager { get; }
        public abstract DateTime CreateDate { get; set; } 
        public abstract DateTime UpdateDate { get; set; }
        #endregion









        #region privates, internals

        #region Triggers

        protected NextDbTrigger[] GetTriggers()
        {
            return this.GetMetaData().Triggers;
        }
        #endregion






        #region ID

        /// <summary>
        /// ID of NextDb record.
        /// </summary>
        /// <value>The ID.</value>
        public int ID { get { return (int)_dbObj.ID; } }

        #endregion

        #region Data
        /// <summary>
        /// Perform row data prepare before Get data. Used for long to int compatibility.
        /// </summary>
        /// <param name="val">Value.</param>
        protected virtual void PrepareDataBeforeGet(object[] val)
        {
            // Column indexes come from the metadata. For example, with {0} and val[0] holding 5L,
            // val[0] becomes the int 5 while the other columns stay as read.
            int[] res = GetMetaData().Compatibility_GetLongToIntColumns();
            if (res == null) return;
            foreach (int columnIndex in res)
            {
                if (val[columnIndex] != null && val[columnIndex] is Int64)
                {
                    Int64 n = (Int64)val[columnIndex];
                    val[columnIndex] = (int) n;
                }
            }
        }

        public object[] Data
        {
            get
            {
                // Reading DataObject is what carries out a pending reload after ResetDataObject.
                // The loop below uses _dbObj directly and would otherwise read the old object.
                var z = DataObject; //to call updatedataobject on demand
                // One slot per key of the object, so index i holds the value stored under
                // KeyForIndex(i).
                object[] val = new object[_dbObj.KeysCount];
                for (int i = 0; i < _dbObj.KeysCount; i++)
                    val[i] = _dbObj[_dbObj.KeyForIndex(i)];
                PrepareDataBeforeGet(val);
                return val;
            }
            set
            {
                // Only the first value.Length keys are written; keys beyond the array keep their
                // values. Reading DataObject first makes the write land on the reloaded object
                // when a reload is pending.
                var z = DataObject; //to call updatedataobject on demand
                for (int i = 0; i < value.Length; i++)
                    _dbObj[_dbObj.KeyForIndex(i)] = value[i];
            }
        }

        public void SetData(int column, object value)
        {
            // Same on-demand reload as in Data, so the write goes to the current object.
            var z = DataObject; //to call updatedataobject on demand
            _dbObj[_dbObj.KeyForIndex(column)] = value;
        }



        /// <summary>
        /// Gets data.
        /// </summary>
        /// <returns>Generic Data object.</returns>
        /// <param name="column">Column index.</param>
        /// <typeparam name="T">Data object type</typeparam>
        public T GetData<T>(int column)
        {
            var z = DataObject; //to call updatedataobject on demand
            var value = _dbObj[_dbObj.KeyForIndex(column)];
            // Int32? also counts as a value type, so both int and int? targets get the
            // Int64-to-int narrowing; for example, a stored 7L read through GetData<int?> returns
            // 7. Values for other types are cast exactly as stored.
            if (value != null && typeof(T).IsValueType)
            {
                if (typeof(T) == typeof(Int32) || typeof(T) == typeof(Int32?))
                {
                    if (value.GetType() == typeof(Int64))
                        value = (int)(Int64)value; 
                }
            }
            // For a reference or nullable T, a null value passes through as null.
            return (T)value;
        }

        protected Int32 GetInt32Data(string key)
        {
            // These helpers look up by key name rather than by column index, and they still go
            // through DataObject.
            return DataObject[key].ToInt32();            
        }

        protected Int32? GetNInt32Data(string key)
        {
            return DataObject[key].ToNInt32();                      
        }

        #region IsColumnChanging

        [Obsolete("JALTALOR.ST: Need to remove")]
        public virtual bool IsColumnChanging(int column, object[] oldData, object[] newData)
        {
            // Missing data on either side counts as a change.
            if ((null == oldData) || (null == newData))
                return true;
            
            object[] fromDelta, toDelta;            
            // GetDelta blanks equal columns to DBNull, so the result is true only when some column
            // differs and the requested column is one of those that differ.
            return GetDelta(oldData, newData, out fromDelta, out toDelta) && !DBNull.Value.Equals(toDelta[column]);
        }

        /// <summary> Compare an object array and return if different
        /// </summary>
        /// <param name="oldData">old data</param>
        /// <param name="newData">new data</param>
        /// <returns>boolean, true == different</returns>
        [Obsolete("JALTALOR.ST: Need to remove")]
        public static Boolean AreDifferent(object[] oldData, object[] newData, params int[] ignoreColumns)
        {
            object[] fromDelta, toDelta;

            // Ignored columns are set to null in both passed arrays, which changes the caller's
            // arrays, and two nulls then compare as equal. For example, ignoring column 3 makes a
            // difference found only in column 3 return false.
            if (ignoreColumns != null)
            {
                // nullify, so they never come out as different
                foreach (int column in ignoreColumns)
                    oldData[column] = newData[column] = null;
            }
            
            return GetObjDelta(oldData, newData, out fromDelta, out toDelta); 

        }

        [Obsolete("JALTALOR.ST: Need to remove")]
        internal virtual bool GetDelta(object[] x, object[] y, out object[] deltaX, out object[] deltaY)
        {
            return GetObjDelta(x, y, out deltaX, out deltaY); 
        }

        [Obsolete("JALTALOR.ST: Need to remove")]
        private static bool GetObjDelta(object[] x, object[] y, out object[] deltaX, out object[] deltaY)
        {
            // The inputs are cloned so that blanking equal columns leaves the callers' arrays
            // untouched. Example: x {1, "a", null} and y {1, "b", null} give deltaX {DBNull, "a",
            // DBNull} and deltaY {DBNull, "b", DBNull}, and the method returns true.
            deltaX = (object[])x.Clone();
            deltaY = (object[])y.Clone();
            bool differences = false;
            // The loop length comes from x, so y must have at least as many elements.
            for (int i = 0; i < deltaX.Length; i++)
            {
                // Two nulls count as equal and are blanked. A null against a non-null value counts
                // as a difference, and both values are kept.
                if (null == deltaX[i] && null == deltaY[i])
                    deltaX[i] = deltaY[i] = DBNull.Value;
                else if (null == deltaX[i] || null == deltaY[i])
                    differences = true;
                else if (deltaX[i].Equals(deltaY[i]))
                    deltaX[i] = deltaY[i] = DBNull.Value;
                else 
                    differences = true;
            }
            return differences;
        }

        #endregion

        #endregion

        #endregion

        #region Realization of IDataObject & IDbDataObjectMetaData

        /// <summary>
        /// Tells if the record is modified internally (column changed)
        /// </summary>
        /// <value></value>
        public bool Modified { get { return this._dbObj.HasChanges; } }
        /// <summary>
        /// Both accessors throw NotSupportedException.
        /// </summary>
        [Obsolete("JALTALOR.ST: Need to remove")]
        public IVelbelioDatabase Db { get { throw new NotSupportedException("Mustn't be used in new implementation!"); } set { throw new NotSupportedException("Mustn't be used in new implementation!"); } }        

        public virtual bool SaveWithoutTimeStamp()
        {
            // Only a record in the Added state is saved. Any other state returns false without
            // calling the hooks or the manager.
            if (_dbObj.State != DataObjectState.Added) 
                return false;
            
            bool rv = false;
            // Unlike Save, this path leaves UpdateDate and SyncVersion as they are.
            try
            {
                // OnBeginSaving sits inside try, so OnEndSaving runs even if the hook or the
                // manager call throws.
                OnBeginSaving();
                _saveOccurring = true;
                rv = DbDataManager.SaveDataObject(this);                
            }
            finally
            {
                _saveOccurring = false;
                OnEndSaving();
            }
            return rv;
        }

        public virtual bool Save()
        {
            if (_dbObj.State != DataObjectState.Added) return false;

            try
            {
                OnBeginSaving();
                // The timestamp and sync version are written before the manager call, so they are
                // part of the saved data.
                UpdateDate = DateTimeProvider.Instance.CurrentUTC;
                // Only records implementing IDbSyncVersion get a sync version; all others skip
                // this step.
                var syncDbObj = this as IDbSyncVersion;
                if (syncDbObj != null)
                    syncDbObj.SyncVersion = GetSyncVersionForSaving();
                bool rv = false;
                try
                              {
                                  _saveOccurring = true;
                                  rv = DbDataManager.SaveDataObject(this);
                              }
                              finally
                              {
                                  _saveOccurring = false;
                              }                
                return rv;
            }
            finally
            {
                OnEndSaving();
            }
        }

        /// <summary>
        /// Empty hooks for subclasses. Save and SaveWithoutTimeStamp call them around every save
        /// that passes the state check.
        /// </summary>
        protected virtual void OnBeginSaving()
        {
            
        }
        protected virtual void OnEndSaving()
        {

        }

        protected virtual long GetSyncVersionForSaving()
        {
            // Returns the current version from the database's sync version manager; subclasses can
            // override this to supply another value.
            return this.DbDataManager.NextDB.SyncVersionManager.Version;
        }

        /// <summary>
        /// Remove the data from DB
        /// </summary>
        /// <returns>True if Remove successful</returns>
        public virtual bool Remove()
        {
            // A Deleted record reports success without calling the manager, so a second Remove
            // returns true. Only Added records are passed to the manager; any other state returns
            // false.
            if (_dbObj.State == DataObjectState.Deleted)
                return true;
            if (_dbObj.State != DataObjectState.Added)
                return false;
            return DbDataManager.RemoveDataObject(this);
        }

        public void PerformTriggers(object[] oldData, object[] newData)
        {
            // Re-entry guard: a call made while triggers are already running on this record
            // returns at once.
            if (_executingTriggers)
                return;

            try
            {
                _executingTriggers = true;
                NextDbTrigger[] Triggers = GetTriggers();
                // One context is built per call and shared by every matching trigger; its
                // Operation decides which triggers apply.
                NextDbTriggerContext context = new NextDbTriggerContext(this, oldData, newData, DateTimeProvider.Instance);
                foreach (NextDbTrigger trigger in Triggers)
                {
                    // Triggers whose Operation differs from the context's are skipped.
                    if (context.Operation == trigger.Operation)
                        trigger.Execute(context);
                }
            }
            finally
            {
                // The guard is reset in finally, so an exception from a trigger does not block
                // later calls.
                _executingTriggers = false;
            }
        }

        #endregion

        #region Implementation of XmlUtils.IToXmlNode

        /// <summary>
        /// Creates the XMLedCommand node.
        /// <remarks>
        /// Uses the row data types to determine the cell contents.
        /// </remarks>
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <returns></returns>
        public System.Xml.XmlNode ToXmlNode(System.Xml.XmlDocument doc)
        {
            // Data applies the on-demand reload and the long-to-int narrowing before the row is
            // turned into XML.
            return NextDbUtil.GetNodeFromObjectArray(doc, GetTable(), Data);
        }

        #endregion

        #region Dictionary

        public IDictionary<string, object> AsDictionary()
        {
            var values = _dbObj.AsDictionary();
            // The cast selects the dictionary overload below rather than the object[] one.
            PrepareDataBeforeGet((IDictionary<string, object>)values);
            return values;
        }

        /// <summary>
        /// Perform dictionary data prepare before Get data. Used for long to int compatibility.
        /// </summary>
        /// <param name="values">Values by column name.</param>
        protected void PrepareDataBeforeGet(IDictionary<string, object> values)
        {
            int[] res = GetMetaData().Compatibility_GetLongToIntColumns();
            if (res == null) return;
            DbTable table = GetMetaData().Table;
            // Enumeration runs over the column index array, not over values, so writing converted
            // values back inside the loop is allowed. For example, index 0 maps to the table's
            // first column name, and a 5L stored there becomes 5.
            foreach (string key in res.Select(table.ColumnName)
                                      .Where(columnName => values[columnName] != null && values[columnName] is Int64))
            {
                values[key] = (int)(Int64)values[key];
            }
        }

        #endregion

        public override string ToString()
        {
            // Each call builds a new XmlDocument only to serialize the row, so the text reflects
            // the current Data.
            return ToXmlNode(new System.Xml.XmlDocument()).OuterXml;
        }

        #region Save handlers
        public event EventHandler<DataEventArgs> OnSaveHandlers;
        internal void InvokeSaveHandlers(object sender, DataEventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var Handlers = OnSaveHandlers;
            if (Handlers != null)
                Handlers(sender, e);
        }

        internal bool ShouldSaveHandlersBeInvoked
        {
            get
            {
                // True when at least one handler is subscribed.
                return OnSaveHandlers != null;
            }
        }
        #endregion
    }
}
