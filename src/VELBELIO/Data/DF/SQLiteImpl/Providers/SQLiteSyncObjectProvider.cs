using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Sync;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>The sync view of one table: the rows created between two sync versions.</summary>
    public class SQLiteSyncObjectProvider : ISyncObjectProvider
    {
        public SQLiteSyncObjectProvider(SQLiteStorage storage, DbTable table)
        {
            Storage = storage;
            Table = table;
        }

        /// <summary>The file the table is in.</summary>
        public SQLiteStorage Storage { get; }

        /// <summary>The table whose rows are reported.</summary>
        public DbTable Table { get; }

        #region Pending

        public IEnumerable<long> GetCreatedObjectsIdBetweenSyncVersions(long begin, long end)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
