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
    /// <summary>Ids of people in outside services (the PersonExternal table).</summary>
    public class SQLitePersonExternalProvider : SQLiteDataObjectProvider, IPersonExternalProvider
    {
        public SQLitePersonExternalProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.PersonExternal).Table)
        {
        }

        /// <summary>Writes reach the file at once, so no row of the external provider is pending.</summary>
        public void Flush(int providerId)
        {
            Commit();
        }

        /// <summary>The person's id at the external provider; null when none is stored.</summary>
        public string GetExternalId(int providerId, int personId)
        {
            return QueryScalar("SELECT ExternalID FROM PersonExternal WHERE ProviderID = ? AND PersonID = ? ORDER BY ID LIMIT 1", providerId, personId) as string;
        }
    }
}
