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
    /// <summary>Saved dynamic filters (the DynamicFilters table).</summary>
    public class SQLiteDynamicFilterProvider : SQLiteDataObjectProvider, IDynamicFilterProvider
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
        /// <paramref name="tableMask"/>; colored filters only when <paramref name="includeColorFilters"/>.
        /// Returns how many were marked.
        /// </summary>
        public int InvalidateFilters(long tableMask, bool includeColorFilters)
        {
            return Execute("UPDATE DynamicFilters SET ResultSetIsReady = 0 WHERE ResultSetIsReady <> 0" +
                " AND ID IN (SELECT FilterID FROM DynamicFilterItem WHERE (TableDependencyMask & ?) <> 0)" +
                (includeColorFilters ? string.Empty : " AND " + NoColors), tableMask);
        }

        /// <summary>Id of the first colored filter that is not ready; null when none.</summary>
        public long? GetInvalidColorFilter()
        {
            object id = QueryScalar("SELECT ID FROM DynamicFilters WHERE ResultSetIsReady = 0 AND NOT " + NoColors + " ORDER BY ID LIMIT 1");
            return id == null ? (long?)null : SQLiteValues.ToInt64(id);
        }

        /// <summary>A filter without colors stores NULL (or blank text) in Colors.</summary>
        private const string NoColors = "(Colors IS NULL OR TRIM(Colors) IN ('', '[]'))";

        #region Pending

        public IDynamicFilterIdProviderFactory DynamicFilterIdProviderFactory
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public List<DynamicFilterPersonColorInfo> GetColorsForPerson(long personId)
        {
            throw new NotImplementedException();
        }

        public Task<List<DynamicFilterPersonColorInfo>> GetColorsForPersonAsync(long personId, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetDynamicFilterPersons(int filterId)
        {
            throw new NotImplementedException();
        }

        public List<int> GetPersonsFromFilterData(List<Tuple<string, int>> filterData)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> GetPersonsFromFilterItemList(int filterItemId)
        {
            throw new NotImplementedException();
        }

        public int GetPersonsCountInFilterItemList(int filterItemId)
        {
            throw new NotImplementedException();
        }

        public string CreateTempFilterItemListWithIDs(List<int> personIds)
        {
            throw new NotImplementedException();
        }

        public void RefreshFilter(int filterId, bool colored)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
