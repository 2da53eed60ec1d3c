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
    /// <summary>Links of children to the relationship of their parents (the ChildRelationship table).</summary>
    public class SQLiteChildProvider : SQLiteDataObjectProvider, IChildProvider
    {
        public SQLiteChildProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.ChildRelationship).Table)
        {
        }

        #region Pending

        public void ClearChildSortOrder()
        {
            throw new NotImplementedException();
        }

        public void IterateChildRelationship(Action<long, long> callback, bool syncInProcess)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> SetPreferredChildRelationshipIfAbsent(int personId, int childRelationshipId, DateTime updateDate)
        {
            throw new NotImplementedException();
        }

        public Task<ISortedDataProvider> GetRelationshipsWithParentByNature(int nature, bool sortByChildName, bool isAscending)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
