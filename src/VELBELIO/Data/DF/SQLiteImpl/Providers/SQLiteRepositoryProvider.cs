/*
 * Gives the Repository table the shared row reading and writing of SQLiteDataObjectProvider. It
 * adds no queries of its own, so every repository read and write goes through the base class.
 */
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
    /// <summary>Repositories (the Repository table).</summary>
    public class SQLiteRepositoryProvider : SQLiteDataObjectProvider, IRepositoryProvider
    {
        public SQLiteRepositoryProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Repository).Table)
        {
        }
    }
}
