/*
 * Binds the generic SQLite row provider to the DnaMatch table from the NextDbUtil metadata, adding
 * no queries of its own.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>DNA matches of DNA facts (the DnaMatch table).</summary>
    public class SQLiteDnaMatchProvider : SQLiteDataObjectProvider, IDnaMatchProvider
    {
        public SQLiteDnaMatchProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.DnaMatch).Table)
        {
        }
    }
}
