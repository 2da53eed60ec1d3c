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

        /// <summary>Removes the newest entry (latest HistoryDate, then highest ID); false when the list is empty.</summary>
        public bool RemoveTopHistoryItem()
        {
            return Execute("DELETE FROM HistoryList WHERE ID = (SELECT ID FROM HistoryList ORDER BY HistoryDate DESC, ID DESC LIMIT 1)") > 0;
        }
    }
}
