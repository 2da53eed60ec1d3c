using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.SQLiteImpl.DataObjectProvider
{
    /// <summary>Fact rows prepared for reports, offered by fact providers that support them.</summary>
    public interface IFactProviderForReports
    {
        /// <summary>(PersonID, fact row) of the facts of the people that have no citation.</summary>
        IEnumerable<Tuple<int, IDataObject>> GetPersonFactsForUnDocumentedFactsReport(IEnumerable<int> personIds, bool preferredOnly);
    }
}
