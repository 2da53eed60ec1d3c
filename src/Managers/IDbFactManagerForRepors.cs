using VELBELIO.Data.DB;
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Fact queries used by the undocumented-facts report.
    /// </summary>
    public interface IDbFactManagerForRepors
    {
        /// <summary>
        /// Get fact identifiers for facts that are not pregerred or are preferred
        /// depending on <paramref name="preferredOnly"/> flag
        /// </summary>
        /// <param name="personIds"></param>
        /// <param name="preferredOnly"></param>
        /// <returns></returns>
        IEnumerable<Tuple<int,IDbFact>> GetPersonFactsForUnDocumentedFactsReport(IEnumerable<int> personIds, bool preferredOnly);
    }
}
