/*
 * Presents rows from a sorted data provider as a list of typed objects reached by position.
 * Records are fetched by index from the provider and turned into objects by the object provider. A
 * dictionary remembers which record ID sits at each position, so later reads can reuse the object
 * provider's cache. SortedListChanged has to run whenever the provider's order or content changes,
 * because cached positions would otherwise map to the wrong records. Data-unavailable errors go to
 * the optional exception notifyee and give a default result; with no notifyee they are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    internal class SortedList<DataObjectType> : ISortedList<DataObjectType>
    {
        private ISortedDataProvider _sortedDataProvider;
        private IDbObjectProvider<DataObjectType> _dbObjectProvider;
        /// <summary>
        /// Maps position to record ID. It is filled lazily by the indexer and FetchRange and
        /// emptied by SortedListChanged, and it stores IDs as int after casting the provider's long
        /// IDs.
        /// </summary>
        private IDictionary<int, int> _cachedIdsForIndexes;
        IExceptionNotifyee _exceptionNotifyee;

        public SortedList(
            ISortedDataProvider sortedDataProvider,
            IDbObjectProvider<DataObjectType> dbObjectProvider,
            IExceptionNotifyee exceptionNotifyee = null
        )
        {
            if (sortedDataProvider == null)
            {
                throw new ArgumentNullException("sortedDataProvider");
            }

            if (dbObjectProvider == null)
            {
                throw new ArgumentNullException("dbObjectProvider");
            }

            _sortedDataProvider = sortedDataProvider;
            _dbObjectProvider = dbObjectProvider;
            _exceptionNotifyee = exceptionNotifyee;

            _cachedIdsForIndexes = new Dictionary<int, int>();
        }

        public DataObjectType this[int index]
        {
            get
            {
                DataObjectType result = default(DataObjectType);
                try
                {
                    if (_cachedIdsForIndexes.ContainsKey(index))
                    {
                        result = _dbObjectProvider.GetCachedObjectByID(_cachedIdsForIndexes[index]);
                    }
                
                    // A miss is a null result or a value-type object equal to its default; then
                    // the record is read by position and its ID cached. For example, a second read
                    // of index 5 goes only to the object cache, using the ID stored by the first
                    // read.
                    if (result == null || (result.GetType().IsValueType && result.Equals(default(DataObjectType))))
                    {
                        IDataObject record = _sortedDataProvider.GetObjectByIndex(index);
                        if (record != null)
                        {
                            _cachedIdsForIndexes[index] = (int)record.ID;
                            result = _dbObjectProvider.GetObjectByIDataObject(record);
                        }
                    }
                }
                catch (DataIsNotAvailableException e)
                {
                    if (!HandleException(e))
                    {
                        throw;
                    }
                }
                // Stays default when the provider has no record at that position or a handled
                // error occurred.
                return result;
            }
        }

        public IList<DataObjectType> FetchRange(int startIndex, int count)
        {
            List<DataObjectType> list = new List<DataObjectType>();
            try {
                // The whole range is fetched up front even when every position is already cached;
                // each fetched record is used only where the cache misses.
                IList<IDataObject> records = _sortedDataProvider.FetchRange(startIndex, count);
                list.Capacity = records.Count;

                for (int i = 0; i < records.Count; i++)
                {
                    DataObjectType listItem = default(DataObjectType);
                    if (_cachedIdsForIndexes.ContainsKey(startIndex + i))
                    {
                        listItem = _dbObjectProvider.GetCachedObjectByID(_cachedIdsForIndexes[startIndex + i]);
                    }

                    if (listItem == null || (listItem.GetType().IsValueType && listItem.Equals(default(DataObjectType))))
                    {
                        IDataObject record = records[i];
                        if (record != null)
                        {
                            _cachedIdsForIndexes[startIndex + i] = (int)record.ID;
                            listItem = _dbObjectProvider.GetObjectByIDataObject(record);
                        }
                    }
                    // A position whose record is null still gets a default entry, so item i in the
                    // result always matches position startIndex + i.
                    list.Add(listItem);
                }
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
            }
            // After a handled error this holds the items gathered before it, which is empty when
            // the range fetch itself failed.
            return list;
        }
        
        /// <summary>
        /// Scans the cached positions first and asks the provider only when the ID has not been
        /// seen. The provider's answer is not added to the cache, and -1 comes back after a handled
        /// error.
        /// </summary>
        public int IndexOf(int itemId)
        {
            int result = -1;
            foreach (KeyValuePair<int, int> entry in _cachedIdsForIndexes)
            {
                if (entry.Value == itemId)
                {
                    result = entry.Key;
                    break;
                }
            }

            if (result == -1)
            {
                try {
                    result = (int)_sortedDataProvider.GetIndexByObjectId(itemId);
                }
                catch (DataIsNotAvailableException e) {
                    if (!HandleException(e))
                    {
                        throw;
                    }
                }
            }

            return result;
        }

        public int Count {
            get {
                int result = 0;
                try {
                    // The provider's long count is cast to int; a handled error reports 0 items.
                    result = (int)_sortedDataProvider.Count;
                }
                catch (DataIsNotAvailableException e) {
                    if (!HandleException(e))
                    {
                        throw;
                    }
                }
                return result;
            }
        }

        public bool Contains(int itemId)
        {
            // True only when IndexOf finds a position, so a handled data error counts as absent.
            return IndexOf(itemId) == -1 ? false : true;
        }

        /// <summary>
        /// Uses the cached ID when present, otherwise asks the provider without caching its answer;
        /// -1 means a handled error.
        /// </summary>
        public int GetObjectIdByIndex(int index)
        {
            int result = -1;
            
            if (_cachedIdsForIndexes.ContainsKey(index))
            {
                result = _cachedIdsForIndexes[index];
            }
            
            if (result == -1)
            {
                try
                {
                    result = (int)_sortedDataProvider.GetObjectIdByIndex(index);
                }
                catch (DataIsNotAvailableException e)
                {
                    if (!HandleException(e))
                    {
                        throw;
                    }
                }
            }
            
            return result;    
        }
        
#region IDisposable properties and methods

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        // The provider is disposed and its reference cleared, so
                        // SortedDataProvider returns null afterwards. If the provider's Dispose
                        // raises a handled data error, the reference is kept but the list is still
                        // marked disposed.
                        _sortedDataProvider.Dispose();
                        _sortedDataProvider = null;
                    }
                    catch (DataIsNotAvailableException e)
                    {
                        if (!HandleException(e))
                        {
                            throw;
                        }
                    }
                }
                IsDisposed = true;
            }
        }

        public bool IsDisposed { get; private set; }

        #endregion

        /// <summary>
        /// Gives subclasses the provider for their own searches; it is null once the list is
        /// disposed.
        /// </summary>
        protected ISortedDataProvider SortedDataProvider
        {
            get
            {
                return _sortedDataProvider;
            }
        }

        /// <summary>
        /// Overrides that keep extra caches reset them and then call this base, as the media list
        /// does, so the position mapping is cleared too.
        /// </summary>
        protected virtual void SortedListChanged()
        {
            _cachedIdsForIndexes.Clear();
        }
        
        public IList<int> GetOrderedIDs()
        {
            try
            {
                // Converts each long ID to int; a handled error falls through to the empty list
                // below.
                return _sortedDataProvider.GetOrderedIDs().Select(lVal => (int)lVal).ToList();
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
            }

            return new List<int>();
        }

        /// <summary>
        /// Returns true only when there is both an exception and a notifyee to pass it to. Callers
        /// rethrow on false, which is why a list built without a notifyee lets
        /// DataIsNotAvailableException escape.
        /// </summary>
        protected bool HandleException(Exception exception)
        {
            if (exception == null || _exceptionNotifyee == null)
            {
                return false;
            }
            _exceptionNotifyee.HandleException(exception);
            return true;
        }
    }
}
