/*
 * Binds the generic SQLite row provider to the AWNodeMedia table, taken from the NextDbUtil
 * metadata. Every read and write comes from the base class.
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
    /// <summary>Media of research-workspace nodes (the AWNodeMedia table).</summary>
    public class SQLiteAWNodeMediaProvider : SQLiteDataObjectProvider, IAWNodeMediaProvider
    {
        /// <summary>
        /// The cast exposes the table metadata that the base constructor needs.
        /// </summary>
        public SQLiteAWNodeMediaProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.AWNodeMedia).Table)
        {
        }
    }
}
