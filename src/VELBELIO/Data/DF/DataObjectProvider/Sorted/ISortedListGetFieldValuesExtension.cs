using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.DF.DataObjectProvider.Sorted
{
    /// <summary>Reads one column of every row of a sorted provider, in sort order.</summary>
    public interface ISortedListGetFieldValuesExtension
    {
        Task<IList<long>> GetLongFieldValuesAsync(string fieldName);
        Task<IList<int>> GetIntFieldValuesAsync(string fieldName);
    }
}
