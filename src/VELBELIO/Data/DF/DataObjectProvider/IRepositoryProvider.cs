using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Repository table.</summary>
    public interface IRepositoryProvider : IDataObjectProvider
    {
        IEnumerable<long> GetAllIDs();
    }
}
