/*
 * Adds filtering and refresh to the sorted list through an updatable provider. Every call that can
 * change which record sits at which position first clears the position cache through
 * SortedListChanged. This keeps a stale position-to-ID mapping from being read afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared.SortedList;
using System.Threading.Tasks;
using VELBELIO.Shared;
using System.Threading;

namespace VELBELIO.Data.NextDB.Sort
{
    internal class UpdatableList<T>: SortedList<T>, IUpdatableSortedList<T>
    {
        private readonly IUpdatableSortedDataProvider _updatableSortedDataProvider;
        
        public UpdatableList(
            IUpdatableSortedDataProvider dataProvider,
            IDbObjectProvider<T> dbObjectProvider,
            IExceptionNotifyee exceptionNotifyee = null
        ): base(dataProvider, dbObjectProvider, exceptionNotifyee)
        {
            _updatableSortedDataProvider = dataProvider;
        }
        
        /// <summary>
        /// Not wrapped in the data-unavailable handling, so that error reaches the caller even when
        /// a notifyee is set; provider IDs are cast from long to int.
        /// </summary>
        public IList<int> GetFilteredIds()
        {
            return _updatableSortedDataProvider.FilteredIds.Select(l => (int)l).ToList();
        }

        /// <summary>
        /// Converts the IDs to long and passes a null list through as null. Only an error thrown
        /// before the provider returns its task is handled here, and in that case a completed task
        /// is returned.
        /// </summary>
        public Task SetFilteredIds(IList<int> filteredIds, FilterMode filterMode, bool emptyIdsListResetsFilter = true)
        {
            SortedListChanged();
            try
            {
                return _updatableSortedDataProvider.SetFilteredIds(
                    filteredIds?.Select(i => (long)i).ToList(),
                    filterMode,
                    emptyIdsListResetsFilter
                );
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return Task.CompletedTask;
            }
        }

        public async Task Update()
        {
            SortedListChanged();
            try
            {
                // Because the call is awaited, errors raised during the update are also caught
                // below. Passing default(CancellationToken) means the update cannot be cancelled.
                await _updatableSortedDataProvider.Update(default(CancellationToken));
                // Positions cached while the update ran are dropped once it completes.
                SortedListChanged();
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
            }
        }

        public void UpdateRecord(long recordID)
        {
            // Clears the cached position of every record, not only recordID's.
            SortedListChanged();
            try
            {
                _updatableSortedDataProvider.UpdateRecord(recordID);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Read straight from the provider, with no error handling.
        /// </summary>
        public FilterMode FilterMode => _updatableSortedDataProvider.FilterMode;
    }
}
