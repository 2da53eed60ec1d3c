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
    /// <summary>Tags (the Tag table).</summary>
    public class SQLiteCategoryProvider : SQLiteDataObjectProvider, ICategoryProvider
    {
        public SQLiteCategoryProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Tag).Table)
        {
        }

        #region Pending

        public IList<IDataObject> GetTagsLinkedToObject(int objectId, int linkTableId)
        {
            throw new NotImplementedException();
        }

        public IList<IDataObject> GetUniqueNameSortedTagsLinkedToTable(int linkTableId)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
