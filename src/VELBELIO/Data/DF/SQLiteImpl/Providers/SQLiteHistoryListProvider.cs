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
    /// <summary>Recently used records (the HistoryList table).</summary>
    public class SQLiteHistoryListProvider : SQLiteDataObjectProvider, IHistoryListProvider
    {
        public SQLiteHistoryListProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.HistoryList).Table)
        {
        }

        #region Pending

        public bool RemoveTopHistoryItem()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
