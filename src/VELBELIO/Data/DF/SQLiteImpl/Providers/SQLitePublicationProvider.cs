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

        #region Pending

        public long? FindByName(string name)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
