using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Citations (the Source table).</summary>
    public class SQLiteSourceProvider : SQLiteDataObjectProvider, ISourceProvider
    {
        public SQLiteSourceProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Source).Table)
        {
        }

        #region Pending

        public long GetCount(bool useMainDb)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDataObject> GetAllSources()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDataObject> GetAssociatedSourcesByRepositoryID(int repositoryId)
        {
            throw new NotImplementedException();
        }

        public long GetAssociatedSourcesCountByRepositoryID(int repositoryId)
        {
            throw new NotImplementedException();
        }

        public IList<int> GetSourceObjectIDsWhichContainsMedia(long[] masterSourceIds, int mediaFileId)
        {
            throw new NotImplementedException();
        }

        public IList<IDataObject> GetUnlinkedSources(SourceListFilterType filterType)
        {
            throw new NotImplementedException();
        }

        public Task<ISortedDataProvider> CreatePreparedSourceTextList(IDictionary<int, string> preparedData)
        {
            throw new NotImplementedException();
        }

        public long FindCitation(string pid, string comment, string pageNumber, string url, string masterSourceStrRepres, string masterSourcePID, int? masterSourceId, FormatInfo masterSourceFormatter)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetCitationIdByWebLinkId(int webLinkId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, string, string, string, string>> GetCitationInfoForSpellCheck()
        {
            throw new NotImplementedException();
        }

        public IList<int> GetRelatedSourcesIds(int personId)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
