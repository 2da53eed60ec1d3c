using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Relationship queries for reports, offered by relationship providers that support them.</summary>
    public interface IRelationshipProviderForReports
    {
        /// <summary>Relationship ids of each person, keyed by person id.</summary>
        IDictionary<int, IEnumerable<int>> GetRelationshipsByPersonID(IList<int> personIds);
    }
}
