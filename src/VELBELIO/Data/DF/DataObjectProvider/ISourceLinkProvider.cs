using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the SourceLink table.</summary>
    public interface ISourceLinkProvider : IDataObjectProvider
    {
        /// <summary>Source links of the citation <paramref name="sourceId"/> to any of the facts.</summary>
        IEnumerable<IDataObject> GetLinksForFactsAndSource(ISet<long> factIds, int sourceId);
        /// <summary>Calls <paramref name="action"/> with each distinct SourceID of the matching links.</summary>
        void ProcessUniqueSourceIDs(Action<long> action, string filter, params object[] parameters);
    }
}
