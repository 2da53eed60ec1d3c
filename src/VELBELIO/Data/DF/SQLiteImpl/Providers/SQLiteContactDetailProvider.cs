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
    /// <summary>Details of contacts (the ContactDetail table).</summary>
    public class SQLiteContactDetailProvider : SQLiteDataObjectProvider, IContactDetailProvider
    {
        public SQLiteContactDetailProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.ContactDetail).Table)
        {
        }

        #region Pending

        public IEnumerable<long> GetIDsWithoutSources()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
