using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the DynamicFilterItem table.</summary>
    public interface IDynamicFilterItemProvider : IDataObjectProvider
    {
        /// <summary>(FilterSQL, operation, table dependency mask) of each item of the filter, in order.</summary>
        List<Tuple<string, int, long>> GetApplyFilterData(int filterId);
        void CreateAndCopyFilterItemList(int fromFilterItemId, int toFilterItemId);
        int NextOrderNum(int filterId, int parentId);
        IEnumerable<long> GetDynamicFilterPersons(int filterId);
        object GetFilterItemJSON(int filterId);
        /// <summary>(ID, JSON) of every item.</summary>
        List<Tuple<int, string>> GetDynamicFilterItems();
        void RemoveFilterListIfExists(int filterItemId);
    }
}
