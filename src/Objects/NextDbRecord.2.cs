/*
 * Base for every record type: it wraps one IDataObject, asks the subclass's metadata for the
 * table, links, triggers and long-to-int columns, and exposes the row both by key and by column
 * position. Positions are turned into keys with KeyForIndex, so metadata column numbers must
 * follow the data object's key order. Save and Remove go ahead only in the states they check and
 * hand the record to DbDataManager; Save stamps UpdateDate first. PerformTriggers runs the
 * metadata triggers matching the context's operation, guarded against reentry, and ToString
 * renders the row as XML. The obsolete delta helpers compare old and new value arrays slot by
 * slot.
 */
using System;
using System.Linq;
using System.Xml;
using VELBELIO.Data.DB;
using VELBELIO.Data.DB.Schema;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public abstract class NextDbRecord : IDbDataObject, IDbDataObjectMetaData
    {
        /// <summary>
        /// Set while PerformTriggers runs, so a nested call on this same record returns at once
        /// instead of running the triggers again.
        /// </summary>
        private bool _executingTriggers;
        private IDataObject _dbObj;
        /// <summary>
        /// True only for the duration of a DbDataManager.SaveDataObject call from Save or
        /// SaveWithoutTimeStamp; cleared in finally even if the save throws.
        /// </summary>
        private bool _saveOccuring;

        public const string ColumnTitleID = "ID";

        protected abstract IDbRecordMetaData GetMetaData();
        public abstract IDbDataManager DbDataManager { get; }
        public abstract DateTime CreateDate { get; set; }
        public abstract DateTime UpdateDate { get; set; }

        #region Metadata wrappers

        protected DbTable GetTable() {
            return GetMetaData().Table;
        }
        protected DbLink[] GetLink() {
            return GetMetaData().Link;
        }

        #endregion

        #region Constructors and basic methods


        internal NextDbRecord(IDataObject dbObj)
        {
            // Every member below dereferences _dbObj without further checks, so a null is refused
            // here.
            if (dbObj == null)
            {
                throw new VelbelioDbException("Null dbObj parameter");
            }

            _dbObj = dbObj;
        }

        internal IDataObject DataObject { get { return _dbObj; } }

        public int ID
        {
            // Converts rather than unboxes, so an ID stored as a long is narrowed as in Data and
            // GetData.
            get { return Convert.ToInt32(_dbObj.ID); }
        }

        #endregion // constructors


        #region Backward compatibility - will be removed soon when we move away from Row-style API

        DbTable IDbDataObjectMetaData.Table {
            get { return GetTable(); }
        }

        DbLink[] IDbDataObjectMetaData.Link {
            get { return GetLink(); }
        }

        protected NextDbTrigger[] GetTriggers() {
            return GetMetaData().Triggers;
        }

        /// <summary>
        /// Narrows in place each listed column holding a boxed long to a boxed int, so a long 42
        /// from storage becomes int 42; nulls and non-long values stay as they are, and a null list
        /// skips the step.
        /// </summary>
        protected virtual void PrepareDataBeforeGet(object[] val) {
            var longToIntColumns = GetMetaData().Compatibility_GetLongToIntColumns();
            if (longToIntColumns != null) {
                foreach (var idx in longToIntColumns) {
                    if (val[idx] != null && val[idx] is long) {
                        var lval = (long) val[idx];
                        val[idx] = (int) lval;
                    }
                }
            }
        }

        public object[] Data
        {
            get
            {
                // Copies values in key order, position i taken from KeyForIndex(i), so the array
                // lines up with the metadata column numbers.
                object[] data = new object[_dbObj.KeysCount];
                for (int i = 0; i < _dbObj.KeysCount; i++)
                {
                    data[i] = _dbObj[_dbObj.KeyForIndex(i)];
                }

                PrepareDataBeforeGet(data);

                return data;
            }

            set
            {
                // Writes only as many keys as the array has entries; a shorter array leaves the
                // remaining keys untouched, and no narrowing is applied on the way in.
                for (int i = 0; i < value.Length; i++)
                {
                    _dbObj[_dbObj.KeyForIndex(i)] = value[i];
                }
            }
        }
        public void SetData(int column, object value)
        {
            _dbObj[_dbObj.KeyForIndex(column)] = value;
        }

        /// <summary>
        /// Only when T is int or int? and the stored value is a boxed long is it narrowed first.
        /// Any other mismatch, such as a stored int read as long, fails the unboxing cast with
        /// InvalidCastException, and a null read as a non-nullable value type throws
        /// NullReferenceException.
        /// </summary>
        public T GetData<T>(int column)
        {
            var rs = _dbObj[_dbObj.KeyForIndex(column)];
            if (rs != null && typeof (T).IsValueType) {
                if (typeof (T) == typeof (int) || typeof (T) == typeof (int?)) {
                    if (rs.GetType() == typeof (long)) { // int returned as long, convert back
                        rs = (int) (long) rs;
                    }
                }
            }

            return (T)rs;
        }

        protected int GetInt32Data(string key) {
            return _dbObj[key].ToInt32();
        }

        protected int? GetNInt32Data(string key) {
            return _dbObj[key].ToNInt32();
        }
       
        [Obsolete("ABC.DE: Need to remove")]
        public virtual bool IsColumnChanging(int column, object[] oldData, object[] newData)
        {
            // Either array missing counts as a change.
            if (oldData == null || newData == null)
            {
                return true;
            }

            object[] deltaX, deltaY;

            // After the delta, unchanged slots hold DBNull, so a non-DBNull slot in deltaY marks
            // the column as changing; with no differences anywhere the answer is false without
            // looking at the column.
            if (GetDelta(oldData, newData, out deltaX, out deltaY))
            {
                return !DBNull.Value.Equals(deltaY[column]);
            }

            return false;
        }

        [Obsolete("ABC.DE: Need to remove")]
        public static bool AreDifferent(object[] oldData, object[] newData, params int[] ignoreColumns)
        {
            object[] deltaX, deltaY;

            // Blanks the ignored columns to null in both caller arrays, which makes them compare
            // as equal; the caller's arrays stay changed afterwards.
            if (ignoreColumns != null)
            {
                foreach (int i in ignoreColumns)
                {
                    oldData[i] = newData[i] = null;
                }
            }

            return GetObjDelta(oldData, newData, out deltaX, out deltaY);
        }

        [Obsolete("ABC.DE: Need to remove")]
        internal virtual bool GetDelta(object[] x, object[] y, out object[] deltaX, out object[] deltaY)
        {
            return GetObjDelta(x, y, out deltaX, out deltaY);
        }

        [Obsolete("ABC.DE: Need to remove")]
        private static bool GetObjDelta(object[] x, object[] y, out object[] deltaX, out object[] deltaY)
        {
            // Works on clones so the inputs keep their values. Slots where both are null or Equal
            // become DBNull in both deltas; differing slots keep their values. For example x = [1,
            // "a", null] and y = [1, "b", null] give deltaX = [DBNull, "a", DBNull], deltaY =
            // [DBNull, "b", DBNull] and true. Boxed int 1 and long 1 count as different, and y
            // must be at least as long as x.
            deltaX = (object[])x.Clone();
            deltaY = (object[])y.Clone();

            bool hasDifferences = false;

            for (int i = 0; i < deltaX.Length; i++)
            {
                if (deltaX[i] == null && deltaY[i] == null)
                {
                    deltaX[i] = deltaY[i] = DBNull.Value;
                    continue;
                }

                if ((deltaX[i] == null || deltaY[i] == null) ||
                    !deltaX[i].Equals(deltaY[i]))
                {
                    hasDifferences = true;
                    continue;
                }

                deltaX[i] = deltaY[i] = DBNull.Value;
            }
            return hasDifferences;
        }
        #endregion // Legacy Code


        #region NextDb IDbDataObject impl

        public bool Modified
        {
            get { return _dbObj.HasChanges; }
        }

        [Obsolete("ABC.DE: Need to remove")] 
        public IVelbelioDatabase Db
        {
            // Both accessors always throw; records of this kind work through DbDataManager
            // instead.
            get { throw new NotSupportedException("Mustn't be used in new implementation!"); }
            set { throw new NotSupportedException("Mustn't be used in new implementation!"); }
        }

        public virtual bool SaveWithoutTimeStamp()
        {
            // Any state other than NotInitialized returns false without saving; UpdateDate is left
            // as it is, unlike Save.
            if (_dbObj.State != DataObjectState.NotInitialized) {
                return false;
            }

            var ret = false;
            try {
                _saveOccuring = true;
                ret = DbDataManager.SaveDataObject(this);
            }
            finally {
                _saveOccuring = false;
            }

            return ret;
        }

        public virtual bool Save()
        {
            if (_dbObj.State != DataObjectState.NotInitialized)
            {
                return false;
            }

            // Stamped before the save so the stored row carries the new time, taken in UTC from
            // the shared provider.
            UpdateDate = DateTimeProvider.Instance.CurrentUTC;

            var ret = false;
            try {
                _saveOccuring = true;
                ret = DbDataManager.SaveDataObject(this);
            }
            finally {
                _saveOccuring = false;
            }

            return ret;
        }

        public virtual bool Remove()
        {
            // An already deleted record counts as removed, so repeated Remove calls return true
            // without reaching the manager.
            if (_dbObj.State == DataObjectState.Deleted) {
                return true;
            }

            if (_dbObj.State != DataObjectState.NotInitialized) {
                return false;
            }

            //No handling of OnSaveHandlers on Remove
            return DbDataManager.RemoveDataObject(this);
        }

        #endregion // NextDb IDbDataObject impl

        public void PerformTriggers(object[] oldData, object[] newData)
        {
            if (_executingTriggers)
            {
                return;
            }

            try
            {
                _executingTriggers = true;
                //Execution of the Triggers within this class - if any exist.

                //Prepare a context that includes data for this save
                var triggers = GetTriggers();
                // Conditions and transforms read from this context, built from this record's old
                // and new rows and the shared time provider.
                var c = new NextDbTriggerContext(this, oldData, newData, DateTimeProvider.Instance);

                //Grab all the triggers for this action - determined by the type of action
                foreach (var t in triggers)
                {
                    //Execute if the trigger is for this Operation
                    if (c.Operation == t.Operation)
                    {
                        t.Execute(c);
                    }
                }
            }
            finally
            {
                // Reset in finally so an exception from a trigger does not leave this record
                // unable to run triggers again.
                _executingTriggers = false;
            }
        }

        public XmlNode ToXmlNode(XmlDocument doc)
        {
            // Serializes the narrowed Data array against the metadata table's columns.
            return NextDbUtil.GetNodeFromObjectArray(doc, GetTable(), Data);
        }

        public override string ToString()
        {
            // Builds a fresh XmlDocument on each call; NextDbPlace.CompareTo orders places by this
            // text.
            return ToXmlNode(new XmlDocument()).OuterXml;
        }

        #region Next Db Events & Handlers

        public event EventHandler<DataEventArgs> OnSaveHandlers;
        internal void InvokeSaveHandlers(object sender, DataEventArgs e)
        {
            // Copies the delegate first so an unsubscribe between the null check and the call
            // cannot leave it null.
            var handlers = OnSaveHandlers;
            if (handlers != null)
            {
                handlers(sender, e);
            }
        }

        internal bool ShouldSaveHandlersBeInvoked
        {
            // True once at least one handler has subscribed.
            get { return OnSaveHandlers != null; }
        }

        #endregion // Next Db Events & Handlers
    }
}
