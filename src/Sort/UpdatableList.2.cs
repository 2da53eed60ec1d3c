/*
 * Adds filtering and refresh to the sorted list by passing them to an
 * IUpdatableSortedDataProvider, the same object the base class holds, and clearing the base index
 * cache around each change. IDs are int for callers and long for the provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Sorted list with possibility of update and filter
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class UpdatableList<T> : SortedList<T>, IUpdatableSortedList<T>
    {
        private readonly IUpdatableSortedDataProvider _updatableSortedDataProvider;

        public UpdatableList(IUpdatableSortedDataProvider dataProvider, IDbObjectProvider<T> dbObjectProvider) 
            : base (dataProvider, dbObjectProvider)
        {
            _updatableSortedDataProvider = dataProvider;
        }

        #region IDbUpdatableSortedList Members

        public IList<int> GetFilteredIds()
        {
            return _updatableSortedDataProvider.FilteredIds.Select(l => (int)l).ToList();
        }

        /// <summary>
        /// Clearing before the await stops reads made during the change from using mappings that
        /// predate it. A null list stays null when passed on.
        /// </summary>
        public async Task SetFilteredIds(IList<int> filteredIds, FilterMode filterMode)
        {
            SortedListChanged();
            await _updatableSortedDataProvider.SetFilteredIds(filteredIds?.Select(i => (long) i).ToList(),
                filterMode);
            // Mappings cached while the change ran are dropped once it completes.
            SortedListChanged();
        }

        public async Task Update()
        {
            SortedListChanged();
            await _updatableSortedDataProvider.Update();
            SortedListChanged();
        }

        /// <summary>
        /// Unlike the async methods, this clears the cache only once, before the synchronous
        /// update.
        /// </summary>
        public void UpdateRecord(long recordID)
        {
            SortedListChanged();
            _updatableSortedDataProvider.UpdateRecord(recordID);
        }

        public FilterMode FilterMode
        {
            get
            { 
                return _updatableSortedDataProvider.FilterMode; 
            }
        }

        #endregion



    }

}
