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

        #region Pending

        public void Flush(int providerId)
        {
            throw new NotImplementedException();
        }

        public string GetExternalId(int providerId, int personId)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
