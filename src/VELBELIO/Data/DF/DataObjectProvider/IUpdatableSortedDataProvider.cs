using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>A sorted view that can be refreshed and narrowed to a set of ids.</summary>
    public interface IUpdatableSortedDataProvider : ISortedDataProvider
    {
        IList<long> FilteredIds { get; }

        FilterMode FilterMode { get; }

        Task SetFilteredIds(List<long> filteredIds, FilterMode filterMode, bool emptyIdsListResetsFilter);
        Task Update(CancellationToken cancellationToken);
        void UpdateRecord(long recordID);
        bool? HasRowsByRegExp(string fieldName, string regexp);
    }
}
