using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>An indexed list of rows given as column-name dictionaries.</summary>
    public interface IIndexCustomDataProvider : IDisposable
    {
        long Count { get; }

        Dictionary<string, object> GetDataByIndex(int index);
        /// <summary>Index of the first row matching an SQL condition, -1 when none.</summary>
        long FindFirstIndexByCondition(string condition);
        Task Update();
    }
}
