using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Links of citations to records (the SourceLink table).</summary>
    public class SQLiteSourceLinkProvider : SQLiteDataObjectProvider, ISourceLinkProvider
    {
        public SQLiteSourceLinkProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.SourceLink).Table)
        {
        }

        #region Pending

        public IEnumerable<IDataObject> GetLinksForFactsAndSource(ISet<long> factIds, int sourceId)
        {
            throw new NotImplementedException();
        }

        public void ProcessUniqueSourceIDs(Action<long> action, string filter, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
