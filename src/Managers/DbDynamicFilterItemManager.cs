/*
 * Manages dynamic filter items, each holding JSON and SQL text, an operation, include settings, an
 * order number, a parent item and a table mask. There are two insert paths: CreateDynamicFilter
 * passes a positional value array, while AddDynamicFilterItem builds a dictionary keyed by column
 * name. The short AddDynamicFilterItem overload first asks the provider for the next order number
 * under the given filter and parent. Calls made straight to the provider catch
 * DataIsNotAvailableException, pass it to HandleException and return a fallback: 0, an empty
 * sequence, an empty list or null. Unlike the contact managers, this one builds a history command
 * description builder for its own type and exposes its provider publicly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Commands;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbDynamicFilterItemManager : DbDataManager, IDbDynamicFilterItemManager
    {
        #region Overrides of DbDataManager

        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        public DbDynamicFilterItemManager(IVelbelioDatabaseNext nextDB, IDynamicFilterItemProvider dynamicFilterItemProvider)
            : base(nextDB)
        {
            _dynamicFilterItemProvider = dynamicFilterItemProvider;
            // The description builder is created for this manager type before OnProviderSetup
            // runs.
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbDynamicFilterItemManager>();
            OnProviderSetup(_dynamicFilterItemProvider);
        }

        protected override IDataObjectProvider DataProvider => _dynamicFilterItemProvider;
        public IDynamicFilterItemProvider DynamicFilterItemProvider => _dynamicFilterItemProvider;
        protected override IDbDataObjectMetaData MetaData => NextDbUtil.DynamicFilterItem;

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }
        #endregion

        #region Implementation of IDbDynamicFilterItemManager
        private NextDbDynamicFilterItem CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbDynamicFilterItem(ido, this);
        }

        public NextDbDynamicFilterItem CreateDynamicFilter(int filterId)
        {
            // Values are positional: filterId fills the second and third slots, every other
            // numeric slot is 0, and both string slots are empty.
            var data = new object[] { (int)0, filterId, filterId, (int)0, (int)0, (int)0, "", (int)0, ""};
            // The cast to the concrete class relies on objects being built by
            // CreateDbDataObjectImpl.
            return (NextDbDynamicFilterItem)CreateAndInsertDataObject<IDbDynamicFilterItem>(data);
        }
        #endregion

        #region IDbDataManager Overrides
        public IDbDynamicFilterItem Get(int id)
        {
            return (IDbDynamicFilterItem)GetDataObject(id);
        }

        public IDbDynamicFilterItem InsertObject(object[] data)
        {
            return (IDbDynamicFilterItem)InsertDataObject(data);
        }

        public bool SaveObject(IDbDynamicFilterItem dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbDynamicFilterItem dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        protected override void CorrectIDValueBeforeInsert(IDictionary<string, object> initialValues)
        {
            base.CorrectIDValueBeforeInsert(initialValues);
        }
        #endregion
        #region Implementation of IDbDynamicFilterItemAccessor
        public IList<IDbDynamicFilterItem> GetAll()
        {
            return GetAll<IDbDynamicFilterItem>();
        }

        public IEnumerable<IDbDynamicFilterItem> EnumerateAllObjects()
        {
            // The provider's enumeration is wrapped so each raw object is turned into a filter
            // item through Get only as the caller enumerates.
            return new DbObjectsEnumerable<IDbDynamicFilterItem>(DataProvider.EnumerateAllObjects(), Get<IDbDynamicFilterItem>);
        }

        public void UpdateDynamicFilterItem(int filterItemId, int filterId, string json, string sql, int operationID, int includeID, int includeFilter, int orderNum, int parent, TableIDMask invalidatingTables)
        {
            // An unknown id returns null, and the method then does nothing.
            var dbRec = Get(filterItemId);
            if (dbRec != null)
            {
                // Each field is assigned only when it differs. Save runs once, and only if at
                // least one field changed, so a call with identical values writes nothing.
                var modified = false;
                if (dbRec.FilterItemJson != json)
                {
                    dbRec.FilterItemJson = json;
                    modified = true;
                }
                if (dbRec.FilterItemSQL != sql)
                {
                    dbRec.FilterItemSQL = sql;
                    modified = true;
                }
                if (dbRec.OperationID != operationID)
                {
                    dbRec.OperationID = operationID;
                    modified = true;
                }
                if (dbRec.IncludeID != includeID)
                {
                    dbRec.IncludeID = includeID;
                    modified = true;
                }
                if (dbRec.IncludeFilter != includeFilter)
                {
                    dbRec.IncludeFilter = includeFilter;
                    modified = true;
                }
                if (dbRec.OrderNum != orderNum)
                {
                    dbRec.OrderNum = orderNum;
                    modified = true;
                }
                if (dbRec.ParentItem != parent)
                {
                    dbRec.ParentItem = parent;
                    modified = true;
                }
                if (dbRec.TableIDMask != invalidatingTables)
                {
                    dbRec.TableIDMask = invalidatingTables;
                    modified = true;
                }
                if (modified)
                    dbRec.Save();
            }
        }

        public void CopyFilterItemList(int fromFilterItemID, int toFilterItemID)
        {
            try
            {
                DynamicFilterItemProvider.CreateAndCopyFilterItemList(fromFilterItemID, toFilterItemID);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
        }

        public int AddDynamicFilterItem(int filterID, string json, string sql, int operationID, int includeID, int includeFilter, long invalidatingTables, int parent)
        {
            var id = 0;
            try
            {
                // Order numbers are computed per filter and parent. If the provider throws
                // DataIsNotAvailableException, id stays 0 and nothing is inserted.
                var nextOrderNum = DynamicFilterItemProvider.NextOrderNum(filterID, parent);
                id = AddDynamicFilterItem(filterID, json, sql, operationID, includeID, includeFilter, invalidatingTables, parent, nextOrderNum);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            return id;
        }

        public int AddDynamicFilterItem(int filterID, string json, string sql, int operationID, int includeID, int includeFilter, long invalidatingTables, int parent, int orderNumber)
        {
            // Column names differ from the item's property names; for example, FilterJson backs
            // FilterItemJson, and the long mask goes into TableDependencyMask.
            IDictionary<string, object> newValues = new Dictionary<string, object>();
            newValues["FilterID"] = filterID;
            newValues["FilterJson"] = json;
            newValues["FilterSQL"] = sql;
            newValues["OperationID"] = operationID;
            newValues["IncludeID"] = includeID;
            newValues["IncludeFilter"] = includeFilter;
            newValues["OrderNum"] = orderNumber;
            newValues["ParentItem"] = parent;
            newValues["UID"] = "";
            newValues["TableDependencyMask"] = invalidatingTables;
            var dataObject = InsertNewDataObject<IDbDynamicFilterItem>(newValues);
            // Returns 0 when the insert yields no object.
            return dataObject?.ID ?? 0;
        }

        public IEnumerable<long> GetDynamicFilterPersons(int filterID)
        {
            IEnumerable<long> result = null;
            try
            {
                result = DynamicFilterItemProvider.GetDynamicFilterPersons(filterID);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            // Null results and handled failures both come back as an empty sequence, so callers
            // never receive null.
            return result ?? Enumerable.Empty<long>();
        }

        public object GetFilterItemJSON(int filterID)
        {
            object result = null;
            try
            {
                result = DynamicFilterItemProvider.GetFilterItemJSON(filterID);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            return result;
        }

        public List<Tuple<int, string>> GetDynamicFilterItems()
        {
            List<Tuple<int, string>> result = null;
            try
            {
                result = DynamicFilterItemProvider.GetDynamicFilterItems();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            // An empty list is returned on failure, so callers can iterate without a null check.
            return result ?? new List<Tuple<int, string>>();
        }

        public void RemoveAllItemsForFilter(int filterID)
        {
            var items = GetAllItemsForFilter(filterID);
            foreach (var item in items)
            {
                // Items whose IncludeID is 1 first have their filter list removed, keyed by the
                // item's own id, before the item itself is removed.
                if (item.IncludeID == 1)
                    RemoveFilterList(item.ID);
                RemoveObject(item);
            }
        }

        public IEnumerable<IDbDynamicFilterItem> GetAllItemsForFilter(int filterID)
        {
            // Goes through the base class, so results are wrapped filter items rather than raw
            // provider objects.
            return GetObjectsByFilter<IDbDynamicFilterItem>("FilterID = ?", filterID);
        }

        public void RemoveFilterList(int filterItemID)
        {
            try
            {
                DynamicFilterItemProvider.RemoveFilterListIfExists(filterItemID);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
        }
        #endregion

        /// <summary>
        /// Assigned only in the constructor and read through DataProvider and
        /// DynamicFilterItemProvider.
        /// </summary>
        private IDynamicFilterItemProvider _dynamicFilterItemProvider;
    }
}
