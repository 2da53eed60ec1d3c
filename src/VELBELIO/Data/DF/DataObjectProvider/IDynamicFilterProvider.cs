using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the DynamicFilter table and of the person lists of the filters.</summary>
    public interface IDynamicFilterProvider : IDataObjectProvider
    {
        IDynamicFilterIdProviderFactory DynamicFilterIdProviderFactory { get; }

        /// <summary>Registers a handler raised before the person list of a filter changes.</summary>
        void RegisterContentWillBeChangedHandler(EventHandler<ContentChangedArgs> handler);
        void UnregisterContentWillBeChangedHandler(EventHandler<ContentChangedArgs> handler);

        List<DynamicFilterPersonColorInfo> GetColorsForPerson(long personId);
        Task<List<DynamicFilterPersonColorInfo>> GetColorsForPersonAsync(long personId, CancellationToken ct);
        IEnumerable<long> GetDynamicFilterPersons(int filterId);
        /// <summary>Runs each (SQL, operation) item in order and combines the person ids.</summary>
        List<int> GetPersonsFromFilterData(List<Tuple<string, int>> filterData);
        IEnumerable<int> GetPersonsFromFilterItemList(int filterItemId);
        int GetPersonsCountInFilterItemList(int filterItemId);
        /// <summary>Stores the ids as a temporary filter item list and returns its key.</summary>
        string CreateTempFilterItemListWithIDs(List<int> personIds);
        /// <summary>Recomputes the person list of the filter.</summary>
        void RefreshFilter(int filterId, bool colored);
        /// <summary>
        /// Marks not ready the filters that depend on the tables in <paramref name="tableMask"/>;
        /// returns how many were marked.
        /// </summary>
        int InvalidateFilters(long tableMask, bool includeColorFilters);
        /// <summary>Id of a colored filter that is not ready; null when none.</summary>
        long? GetInvalidColorFilter();
    }
}
