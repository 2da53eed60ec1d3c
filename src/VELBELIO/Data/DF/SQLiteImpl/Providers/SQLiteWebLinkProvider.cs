/*
 * Gives the WebLink table the shared SQLite row provider's behaviour unchanged and adds no members
 * of its own.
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
    /// <summary>Web links of records (the WebLink table).</summary>
    public class SQLiteWebLinkProvider : SQLiteDataObjectProvider, IWebLinkProvider
    {
        /// <summary>
        /// The table layout comes from the WebLink metadata.
        /// </summary>
        public SQLiteWebLinkProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.WebLink).Table)
        {
        }
    }
}
