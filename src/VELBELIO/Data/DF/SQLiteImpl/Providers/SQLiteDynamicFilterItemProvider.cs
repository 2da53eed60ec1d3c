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
    /// <summary>Items (criteria) of dynamic filters (the DynamicFilterItem table).</summary>
    public class SQLiteDynamicFilterItemProvider : SQLiteDataObjectProvider, IDynamicFilterItemProvider
    {
        public SQLiteDynamicFilterItemProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.DynamicFilterItem).Table)
        {
        }

        #region Pending

        public List<Tuple<string, int, long>> GetApplyFilterData(int filterId)
        {
            throw new NotImplementedException();
        }

        public void CreateAndCopyFilterItemList(int fromFilterItemId, int toFilterItemId)
        {
            throw new NotImplementedException();
        }

        public int NextOrderNum(int filterId, int parentId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetDynamicFilterPersons(int filterId)
        {
            throw new NotImplementedException();
        }

        public object GetFilterItemJSON(int filterId)
        {
            throw new NotImplementedException();
        }

        public List<Tuple<int, string>> GetDynamicFilterItems()
        {
            throw new NotImplementedException();
        }

        public void RemoveFilterListIfExists(int filterItemId)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
