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
    /// <summary>Records of deleted items (the Deleted table; rows are keyed by their row id).</summary>
    public class SQLiteDeletedProvider : SQLiteDataObjectProvider, IDeletedProvider
    {
        public SQLiteDeletedProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Deleted).Table)
        {
        }

        #region Pending

        public void FilterAndProcessDeletes(Action<long, int> action, string filter, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public string GetTitleFromDeletedItem(string deletedItemId, int itemType)
        {
            throw new NotImplementedException();
        }

        public void SetCustomDefaultDateTimeForDeleteDate(DateTime deleteDate)
        {
            throw new NotImplementedException();
        }

        public void ResetCustomDefaultDateTimeForDeleteDate()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
