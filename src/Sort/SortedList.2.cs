/*
 * Presents rows from a sorted data provider by index, turning each row into a typed object through
 * an object provider. It keeps a map from index to ID for rows already read, so a repeated read of
 * an index can use the object provider's by-ID lookup instead of the data provider. Subclasses
 * that change the order or the filter call SortedListChanged to clear that map, because cached
 * indexes no longer match. Disposing the list disposes the data provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Basic sorted data set for database objects
    /// </summary>
    /// <typeparam name="DataObjectType"></typeparam>
    internal class SortedList<DataObjectType> : ISortedList<DataObjectType>
    {
        private ISortedDataProvider _sortedDataProvider;
        private IDbObjectProvider<DataObjectType> _dbObjectProvider;
        /// <summary>
        /// Filled only as indexes are read through the indexer; it holds one ID per index, not
        /// objects.
        /// </summary>
        private IDictionary<int, int> _cachedIdsForIndexes;

        public SortedList(ISortedDataProvider sortedDataProvider, IDbObjectProvider<DataObjectType> dbObjectProvider)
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
            _cachedIdsForIndexes = new Dictionary<int, int>();
        }

        #region ISortedList<DataObjectType> Members

        /// <summary>
        /// First tries the cached ID for the index; if there is none, or the by-ID lookup gives
        /// null, it reads the row from the provider, records the row's ID and builds the object. If
        /// the provider gives no row, default is returned and nothing is cached.
        /// </summary>
        public DataObjectType this[int index]
        {
            get 
            {
                var result = default(DataObjectType);

                if (_cachedIdsForIndexes.ContainsKey(index))
                {
                    result = _dbObjectProvider.GetCachedObjectByID(_cachedIdsForIndexes[index]);
                } 
                
                if (result == null)
                {
                    IDataObject ido = _sortedDataProvider.GetObjectByIndex(index);
                    if (ido != null)
                    {
                        _cachedIdsForIndexes[index] = (int)(ido.ID);
                        result = _dbObjectProvider.GetObjectByIDataObject(ido);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Scans the cache linearly for the first index mapped to the ID and asks the provider only
        /// on a miss; Contains treats -1 from here as absence.
        /// </summary>
        public int IndexOf(int itemId)
        {
            int cachedIndex = -1;
            foreach (var kv in _cachedIdsForIndexes)
            {
                if (kv.Value == itemId)
                {
                    cachedIndex = kv.Key;
                    break;
                }
            }
            if (cachedIndex != -1)
            {
                return cachedIndex;
            }

            return (int)_sortedDataProvider.GetIndexByObjectId(itemId);
        }

        public int Count
        {
            get
            {
                return (int)_sortedDataProvider.Count;
            }
        }

        public bool Contains(int itemId)
        {
            return IndexOf(itemId) != -1;
        }

        public int GetObjectIdByIndex(int index)
        {
            int cachedObjectId = -1;
            // Like the indexer, this reads the cache first, but a miss goes to the provider
            // without adding to the cache.
            if (_cachedIdsForIndexes.ContainsKey(index))
            {
                cachedObjectId = _cachedIdsForIndexes[index];
            }
            if (cachedObjectId != -1)
            {
                return cachedObjectId;
            }

            return (int)_sortedDataProvider.GetObjectIdByIndex(index);
        }

        #endregion

        #region IDisposable

        /// <summary>
        ///  Joining idisposable with dispose pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Disposes the provider only when called from Dispose and sets the field to null, so
        /// SortedDataProvider returns null afterwards; repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    _sortedDataProvider.Dispose();
                    _sortedDataProvider = null;
                }
                IsDisposed = true;
            }
        }

        #endregion

        public bool IsDisposed { get; private set; }

        protected ISortedDataProvider SortedDataProvider
        {
            get { return _sortedDataProvider; }
        }

        /// <summary>
        /// Clears every index-to-ID mapping; it is needed after any change to order or filtering,
        /// or a stale index would return the wrong object.
        /// </summary>
        protected void SortedListChanged()
        {
            _cachedIdsForIndexes.Clear();
        }


        /// <summary>
        /// Reads straight from the provider and converts each long ID to int.
        /// </summary>
        public IList<int> GetOrderedIDs()
        {
            return _sortedDataProvider.GetOrderedIDs().Select(lVal => (int)lVal).ToList();
        }
    }

}
