using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the ContactDetail table.</summary>
    public interface IContactDetailProvider : IDataObjectProvider
    {
        /// <summary>Ids of the details that no contact refers to.</summary>
        IEnumerable<long> GetIDsWithoutSources();
    }
}
