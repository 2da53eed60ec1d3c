/*
 * Binds the generic SQLite row provider to the TagLink table from the NextDbUtil metadata. Every
 * read and write comes from the base class.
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
    /// <summary>Links of tags to records (the TagLink table).</summary>
    public class SQLiteCategoryLinkProvider : SQLiteDataObjectProvider, ICategoryLinkProvider
    {
        public SQLiteCategoryLinkProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.TagLink).Table)
        {
        }
    }
}
