/*
 * Binds the generic SQLite row provider to the AWNode table from the NextDbUtil metadata. It adds
 * no queries, so all behaviour is inherited.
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
    /// <summary>Research-workspace nodes (the AWNode table).</summary>
    public class SQLiteAWNodeProvider : SQLiteDataObjectProvider, IAWNodeProvider
    {
        public SQLiteAWNodeProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.AWNode).Table)
        {
        }
    }
}
