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
    /// <summary>Saved publications (the Publication table).</summary>
    public class SQLitePublicationProvider : SQLiteDataObjectProvider, IPublicationProvider
    {
        public SQLitePublicationProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Publication).Table)
        {
        }

        /// <summary>The id of the oldest publication with the name; null when there is none.</summary>
        public long? FindByName(string name)
        {
            object id = QueryScalar("SELECT ID FROM Publication WHERE Name = ? ORDER BY ID LIMIT 1", name);
            return id == null ? (long?)null : SQLiteValues.ToInt64(id);
        }
    }
}
