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

        /// <summary>The tags linked to the record, by name.</summary>
        public IList<IDataObject> GetTagsLinkedToObject(int objectId, int linkTableId)
        {
            return QueryObjects("ID IN (SELECT TagID FROM TagLink WHERE LinkID = ? AND LinkTableID = ?) ORDER BY Name, ID", objectId, linkTableId);
        }

        /// <summary>One tag per name (the oldest) among the tags for the table, by name.</summary>
        public IList<IDataObject> GetUniqueNameSortedTagsLinkedToTable(int linkTableId)
        {
            return QueryObjects("ID IN (SELECT MIN(ID) FROM Tag WHERE TableID = ? GROUP BY Name) ORDER BY Name, ID", linkTableId);
        }
    }
}
