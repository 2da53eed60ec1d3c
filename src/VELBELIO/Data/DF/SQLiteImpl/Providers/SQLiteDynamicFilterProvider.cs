using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Saved dynamic filters (the DynamicFilters table), their person lists (through
    /// <see cref="SQLiteDynamicFilterIdProvider"/>) and the SQL of their items run against the tree.
    /// </summary>
    public class SQLiteDynamicFilterProvider : SQLiteDataObjectProvider, IDynamicFilterProvider, IDynamicFilterIdProviderFactory
    {
        public SQLiteDynamicFilterProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.DynamicFilter).Table)
        {
        }

        private EventHandler<ContentChangedArgs> _contentWillBeChanged;

        public void RegisterContentWillBeChangedHandler(EventHandler<ContentChangedArgs> handler)
        {
            _contentWillBeChanged += handler;
        }

        public void UnregisterContentWillBeChangedHandler(EventHandler<ContentChangedArgs> handler)
        {
            _contentWillBeChanged -= handler;
        }

        /// <summary>Raises the registered handlers before the person list of a filter changes.</summary>
        protected void OnContentWillBeChanged(ContentChangedArgs args)
        {
            _contentWillBeChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Marks not ready the ready filters with an item that depends on a table in
        /// <paramref name="tableMask"/>; colored filters only when <paramref name="includeColorFilters"/>,
        /// which also marks every colored group computed from the family (ancestors, descendants,
        /// four colours: they have no items). Returns how many were marked.
        /// </summary>
        public int InvalidateFilters(long tableMask, bool includeColorFilters)
        {
            string byItems = "ID IN (SELECT FilterID FROM DynamicFilterItem WHERE (TableDependencyMask & ?) <> 0)";
            return Execute("UPDATE DynamicFilters SET ResultSetIsReady = ? WHERE ResultSetIsReady <> 0 AND " +
                (includeColorFilters ? "(" + byItems + " OR (Type IN (?, ?, ?, ?, ?) AND NOT " + NoColors + "))" : byItems + " AND " + NoColors),
                includeColorFilters
                    ? new object[] { false, tableMask, (int)DynamicFilterType.Ancestors, (int)DynamicFilterType.Descendants, (int)DynamicFilterType.AncestorsAndDescendants,
                        (int)DynamicFilterType.FourColors, (int)DynamicFilterType.AncestorsDescendants }
                    : new object[] { false, tableMask });
        }

        /// <summary>Id of the first colored filter that is not ready; null when none.</summary>
        public long? GetInvalidColorFilter()
        {
            object id = QueryScalar("SELECT ID FROM DynamicFilters WHERE ResultSetIsReady = 0 AND NOT " + NoColors + " ORDER BY ID LIMIT 1");
            return id == null ? (long?)null : SQLiteValues.ToInt64(id);
        }

        /// <summary>A filter without colors stores NULL (or blank text) in Colors.</summary>
        private const string NoColors = "(Colors IS NULL OR TRIM(Colors) IN ('', '[]'))";

        #region Person lists

        /// <summary>The provider of the filters' person lists (the DynamicFilterPersons table).</summary>
        public IDynamicFilterIdProviderFactory DynamicFilterIdProviderFactory => this;

        IDynamicFilterIdProvider IDynamicFilterIdProviderFactory.GetDynamicFilterIdProvider()
        {
            lock (_idProviderLock)
            {
                return _idProvider ?? (_idProvider = new SQLiteDynamicFilterIdProvider(Storage, OnContentWillBeChanged));
            }
        }

        /// <summary>The colored filters the person belongs to, with the person's colour index in each, by filter id.</summary>
        public List<DynamicFilterPersonColorInfo> GetColorsForPerson(long personId)
        {
            return QueryRows("SELECT f.ID, f.Type, f.Colors, p.ColorIndex FROM DynamicFilterPersons p JOIN DynamicFilters f ON f.ID = p.FilterID" +
                    " WHERE p.PersonID = ? AND NOT " + NoColors.Replace("Colors", "f.Colors") + " ORDER BY f.ID, p.ID", personId)
                .Select(r => new DynamicFilterPersonColorInfo
                {
                    ItemID = SQLiteValues.ToInt64(r[0]),
                    Type = (int)SQLiteValues.ToInt64(r[1]),
                    Colors = Convert.ToString(r[2], CultureInfo.InvariantCulture),
                    ColorIndex = r[3] == null ? 0 : SQLiteValues.ToInt64(r[3])
                })
                .ToList();
        }

        public Task<List<DynamicFilterPersonColorInfo>> GetColorsForPersonAsync(long personId, CancellationToken ct)
        {
            return Task.Run(() => GetColorsForPerson(personId), ct);
        }

        /// <summary>The stored members of the filter, by person id.</summary>
        public IEnumerable<long> GetDynamicFilterPersons(int filterId)
        {
            return SQLiteDynamicFilterItemProvider.DynamicFilterPersons(this, filterId);
        }

        /// <summary>
        /// Runs the items in order and combines their person ids by the item's operation:
        /// <see cref="OperationAdd"/> (and any unknown value) adds them, <see cref="OperationRemove"/>
        /// takes them away, <see cref="OperationKeep"/> keeps only the people also in them. An item
        /// with empty SQL (the generator's answer to a filter it cannot express) selects nobody.
        /// The result is ordered by person id.
        /// </summary>
        public List<int> GetPersonsFromFilterData(List<Tuple<string, int>> filterData)
        {
            var result = new HashSet<long>();
            foreach (Tuple<string, int> item in filterData ?? new List<Tuple<string, int>>())
            {
                var ids = string.IsNullOrWhiteSpace(item.Item1) ? new HashSet<long>() : new HashSet<long>(QueryIds(item.Item1));
                switch (item.Item2)
                {
                    case OperationRemove:
                        result.ExceptWith(ids);
                        break;
                    case OperationKeep:
                        result.IntersectWith(ids);
                        break;
                    default:
                        result.UnionWith(ids);
                        break;
                }
            }
            return result.Where(id => id > 0).OrderBy(id => id).Select(id => (int)id).ToList();
        }

        public IEnumerable<int> GetPersonsFromFilterItemList(int filterItemId)
        {
            return QueryIds("SELECT PersonID FROM DynamicFilterItemList WHERE FilterItemID = ? ORDER BY ID", filterItemId).Select(id => (int)id).ToList();
        }

        public int GetPersonsCountInFilterItemList(int filterItemId)
        {
            return (int)SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM DynamicFilterItemList WHERE FilterItemID = ?", filterItemId));
        }

        /// <summary>
        /// Stores the ids as a temporary list under a new negative item id and returns that id as
        /// text; IDynamicFilterItemProvider.CreateAndCopyFilterItemList(key, itemId) gives it to an item.
        /// </summary>
        public string CreateTempFilterItemListWithIDs(List<int> personIds)
        {
            using (IDQTransaction transaction = Storage.BeginTransaction(false, null))
            {
                long key = Math.Min(0, SQLiteValues.ToInt64(QueryScalar("SELECT IFNULL(MIN(FilterItemID), 0) FROM DynamicFilterItemList"))) - 1;
                foreach (int personId in personIds ?? new List<int>())
                {
                    Execute("INSERT INTO DynamicFilterItemList (FilterItemID, PersonID) VALUES (?, ?)", key, personId);
                }
                transaction.Commit();
                return key.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Runs the filter's items and stores the people they select as its members (colour index
        /// 0). A filter without items (a custom group) keeps the members it has.
        /// </summary>
        public void RefreshFilter(int filterId, bool colored)
        {
            List<Tuple<string, int, long>> items = SQLiteDynamicFilterItemProvider.ApplyFilterData(this, filterId);
            if (items.Count == 0)
            {
                return;
            }
            List<int> persons = GetPersonsFromFilterData(items.Select(i => Tuple.Create(i.Item1, i.Item2)).ToList());
            var idProvider = (SQLiteDynamicFilterIdProvider)DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
            idProvider.UpdatePersonGroupListWithColorIndex(filterId, colored, persons.Select(p => Tuple.Create((long)p, 0L)));
        }

        #endregion

        /// <summary>Item operation: add the people the item selects.</summary>
        public const int OperationAdd = 0;

        /// <summary>Item operation: take away the people the item selects.</summary>
        public const int OperationRemove = 1;

        /// <summary>Item operation: keep only the people the item selects too.</summary>
        public const int OperationKeep = 2;

        private readonly object _idProviderLock = new object();
        private SQLiteDynamicFilterIdProvider _idProvider;
    }
}
