using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjects;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Source (citation) table.</summary>
    public interface ISourceProvider : IDataObjectProvider
    {
        long GetCount(bool useMainDb);
        IEnumerable<IDataObject> GetAllSources();
        IEnumerable<IDataObject> GetAssociatedSourcesByRepositoryID(int repositoryId);
        long GetAssociatedSourcesCountByRepositoryID(int repositoryId);
        IList<int> GetSourceObjectIDsWhichContainsMedia(long[] masterSourceIds, int mediaFileId);
        IList<IDataObject> GetUnlinkedSources(SourceListFilterType filterType);
        /// <summary>A sorted provider over the given (ID, text) pairs, searchable by "formattedText".</summary>
        Task<ISortedDataProvider> CreatePreparedSourceTextList(IDictionary<int, string> preparedData);
        /// <summary>Id of the citation matching all the values; -1 when none.</summary>
        long FindCitation(string pid, string comment, string pageNumber, string url, string masterSourceStrRepres, string masterSourcePID, int? masterSourceId, FormatInfo masterSourceFormatter);
        IEnumerable<long> GetCitationIdByWebLinkId(int webLinkId);
        /// <summary>(ID, Comment, Footnote, PageNumber, URL) of every citation.</summary>
        IEnumerable<Tuple<long, string, string, string, string>> GetCitationInfoForSpellCheck();
        IList<int> GetRelatedSourcesIds(int personId);
    }
}
