using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.DF.DataObjects
{
    /// <summary>
    /// Base row: values by column position, writes kept as pending changes until Save. A provider
    /// derives from it and writes or deletes the stored row.
    /// </summary>
    public abstract class DataObject : IDataObject
    {
        private readonly object[] _values;
        private readonly object[] _stored;
        private readonly SortedSet<int> _changed = new SortedSet<int>();

        protected DataObject(DataObjectMetaData metaData, object[] values, DataObjectState state)
        {
            MetaData = metaData;
            _values = new object[metaData.Columns.Count];
            if (values != null)
                Array.Copy(values, _values, Math.Min(values.Length, _values.Length));
            _stored = (object[])_values.Clone();
            State = state;
            IsTrackUnsavedChangesEnable = true;
        }

        public DataObjectMetaData MetaData { get; }

        public DataObjectState State { get; protected set; }

        public bool IsTrackUnsavedChangesEnable { get; set; }

        public long ID
        {
            get
            {
                int index = MetaData.IndexOf("ID");
                return index < 0 ? 0 : _values[index].ToInt64();
            }
        }

        /// <summary>
        /// Unknown column names throw KeyNotFoundException.
        /// </summary>
        public object this[string key]
        {
            get { return _values[IndexOfKey(key)]; }
            set { this[IndexOfKey(key)] = value; }
        }

        public object this[int index]
        {
            get { return _values[index]; }
            set
            {
                if (value is DBNull)
                    value = null;
                _values[index] = value;
                if (Equals(_stored[index], value))
                    _changed.Remove(index);
                else
                    _changed.Add(index);
            }
        }

        public IDataObject Fields => this;

        public int KeysCount => _values.Length;

        public string KeyForIndex(int index)
        {
            return MetaData.Columns[index];
        }

        public bool TryGetValue(string key, out object value)
        {
            int index = MetaData.IndexOf(key);
            value = index < 0 ? null : _values[index];
            return index >= 0;
        }

        public bool HasChanges => _changed.Count > 0;

        public IEnumerable<string> GetKeysOfChangedValues()
        {
            return _changed.Select(KeyForIndex).ToList();
        }

        public IDictionary<string, object> AsDictionary()
        {
            var result = new Dictionary<string, object>(_values.Length);
            for (int i = 0; i < _values.Length; i++)
                result[MetaData.Columns[i]] = _values[i];
            return result;
        }

        /// <summary>
        /// The values as last read or saved, by column name.
        /// </summary>
        public IDictionary<string, object> StoredValuesAsDictionary()
        {
            var result = new Dictionary<string, object>(_stored.Length);
            for (int i = 0; i < _stored.Length; i++)
                result[MetaData.Columns[i]] = _stored[i];
            return result;
        }

        /// <summary>
        /// Writes the pending changes; nothing happens without changes.
        /// </summary>
        public void Save()
        {
            if (!HasChanges)
                return;
            WriteChanges(_changed.ToDictionary(KeyForIndex, i => _values[i]));
            foreach (int i in _changed)
                _stored[i] = _values[i];
            _changed.Clear();
        }

        public void Remove()
        {
            if (State == DataObjectState.Deleted)
                return;
            DeleteRow();
            State = DataObjectState.Deleted;
        }

        /// <summary>
        /// Takes the values of a row of the same columns as the stored ones; pending changes are dropped.
        /// </summary>
        protected void SetStoredValues(IDataObject row)
        {
            for (int i = 0; i < _values.Length; i++)
                _values[i] = _stored[i] = row[i];
            _changed.Clear();
        }

        /// <summary>
        /// Stores the changed values (by column name) of this row.
        /// </summary>
        protected abstract void WriteChanges(IDictionary<string, object> changes);

        /// <summary>
        /// Deletes this row from the store.
        /// </summary>
        protected abstract void DeleteRow();

        private int IndexOfKey(string key)
        {
            int index = MetaData.IndexOf(key);
            if (index < 0)
                throw new KeyNotFoundException($"Column '{key}' not found in {MetaData.TableName}");
            return index;
        }
    }
}
