using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Items (criteria) of dynamic filters (the DynamicFilterItem table) and the person lists of
    /// items (the DynamicFilterItemList table).
    /// </summary>
    public class SQLiteDynamicFilterItemProvider : SQLiteDataObjectProvider, IDynamicFilterItemProvider
    {
        public SQLiteDynamicFilterItemProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.DynamicFilterItem).Table)
        {
        }

        #region Items and their person lists

        /// <summary>(FilterSQL, OperationID, TableDependencyMask) of the filter's items in OrderNum order.</summary>
        public List<Tuple<string, int, long>> GetApplyFilterData(int filterId)
        {
            return ApplyFilterData(this, filterId);
        }

        /// <summary>
        /// The apply data of a filter's items, read through any provider of the file. An item with
        /// IncludeID 1 and no SQL of its own selects the people of its person list.
        /// </summary>
        internal static List<Tuple<string, int, long>> ApplyFilterData(SQLiteDataObjectProvider provider, int filterId)
        {
            return provider.Storage.QueryRows(
                    "SELECT ID, FilterSQL, OperationID, TableDependencyMask, IncludeID FROM DynamicFilterItem WHERE FilterID = ? ORDER BY OrderNum, ID", filterId)
                .Select(r =>
                {
                    string sql = Convert.ToString(r[1], CultureInfo.InvariantCulture);
                    if (string.IsNullOrWhiteSpace(sql) && r[4] != null && SQLiteValues.ToInt64(r[4]) == 1)
                    {
                        sql = "SELECT PersonID AS ID FROM DynamicFilterItemList WHERE FilterItemID = " + SQLiteValues.ToInt64(r[0]).ToString(CultureInfo.InvariantCulture);
                    }
                    return Tuple.Create(sql, r[2] == null ? 0 : (int)SQLiteValues.ToInt64(r[2]), r[3] == null ? 0L : SQLiteValues.ToInt64(r[3]));
                })
                .ToList();
        }

        /// <summary>Makes the person list of toFilterItemId a copy of that of fromFilterItemId (a temporary list key too).</summary>
        public void CreateAndCopyFilterItemList(int fromFilterItemId, int toFilterItemId)
        {
            using (IDQTransaction transaction = Storage.BeginTransaction(false, null))
            {
                Execute("DELETE FROM DynamicFilterItemList WHERE FilterItemID = ?", toFilterItemId);
                Execute("INSERT INTO DynamicFilterItemList (FilterItemID, PersonID) SELECT ?, PersonID FROM DynamicFilterItemList WHERE FilterItemID = ? ORDER BY ID",
                    toFilterItemId, fromFilterItemId);
                transaction.Commit();
            }
        }

        /// <summary>One more than the highest OrderNum among the filter's items under the parent; 0 for the first.</summary>
        public int NextOrderNum(int filterId, int parentId)
        {
            return (int)SQLiteValues.ToInt64(QueryScalar(
                "SELECT IFNULL(MAX(OrderNum) + 1, 0) FROM DynamicFilterItem WHERE FilterID = ? AND IFNULL(ParentItem, 0) = ?", filterId, parentId));
        }

        /// <summary>The stored members of the filter, by person id.</summary>
        public IEnumerable<long> GetDynamicFilterPersons(int filterId)
        {
            return DynamicFilterPersons(this, filterId);
        }

        /// <summary>The stored members of a filter by person id, read through any provider of the file.</summary>
        internal static IList<long> DynamicFilterPersons(SQLiteDataObjectProvider provider, int filterId)
        {
            return provider.Storage.QueryRows("SELECT DISTINCT PersonID FROM DynamicFilterPersons WHERE FilterID = ? AND PersonID IS NOT NULL ORDER BY PersonID", filterId)
                .Select(r => SQLiteValues.ToInt64(r[0]))
                .ToList();
        }

        /// <summary>The JSON text of the filter's first item; null when it has none.</summary>
        public object GetFilterItemJSON(int filterId)
        {
            return QueryScalar("SELECT FilterJson FROM DynamicFilterItem WHERE FilterID = ? ORDER BY OrderNum, ID LIMIT 1", filterId);
        }

        /// <summary>(ID, FilterJson) of every item, by id.</summary>
        public List<Tuple<int, string>> GetDynamicFilterItems()
        {
            return QueryRows("SELECT ID, FilterJson FROM DynamicFilterItem ORDER BY ID")
                .Select(r => Tuple.Create((int)SQLiteValues.ToInt64(r[0]), Convert.ToString(r[1], CultureInfo.InvariantCulture)))
                .ToList();
        }

        public void RemoveFilterListIfExists(int filterItemId)
        {
            Execute("DELETE FROM DynamicFilterItemList WHERE FilterItemID = ?", filterItemId);
        }

        #endregion
    }
}
