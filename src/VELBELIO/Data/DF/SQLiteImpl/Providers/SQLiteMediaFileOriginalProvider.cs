/*
 * Exposes the MediaFileOriginal table through the shared SQLite data-object provider base, passing
 * it the table taken from the NextDbUtil.MediaFileOriginal metadata and adding no members of its
 * own.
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
    /// <summary>Hashes of the original media files (the MediaFileOriginal table).</summary>
    public class SQLiteMediaFileOriginalProvider : SQLiteDataObjectProvider, IMediaFileOriginalProvider
    {
        public SQLiteMediaFileOriginalProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.MediaFileOriginal).Table)
        {
        }
    }
}
