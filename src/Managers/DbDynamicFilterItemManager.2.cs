/*
 * Manages dynamic filter items, which are rows tied to a filter by FilterID and arranged by
 * ParentItem and OrderNum. Typed create, get, save and remove calls go through the DbDataManager
 * base class. Copying item lists, listing a filter's persons and reading item JSON are handed to
 * the IDynamicFilterItemProvider. Those provider calls catch DataIsNotAvailableException, pass it
 * to HandleException and then return a fallback: 0, an empty sequence, an empty list or null.
 * RemoveAllItemsForFilter removes an item's provider-side list before the item itself when
 * IncludeID is 1.
 */
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;


namespace VELBELIO.Data.NextDB.Managers
{
    public class DbDynamicFilterItemManager : DbDataManager, IDbDynamicFilterItemManager
    {
        /// <summary>
        /// Set once in the constructor. It backs both the protected DataProvider and the public
        /// DynamicFilterItemProvider.
        /// </summary>
        private IDynamicFilterItemProvider _dynamicFilterItemProvider;

        public DbDynamicFilterItemManager(IVelbelioDatabaseNext nextDB, IDynamicFilterItemProvider dynamicFilterItemProvider)
            : base(nextDB)
        {
            _dynamicFilterItemProvider = dynamicFilterItemProvider;
            // Assigned before OnProviderSetup, so DataProvider is already non-null during setup.
            OnProviderSetup(_dynamicFilterItemProvider);
        }

        #region implementation of base class
        protected override IDataObjectProvider DataProvider
        {
            get { return _dynamicFilterItemProvider; }
        }
        
        public IDynamicFilterItemProvider DynamicFilterItemProvider
        {
            get { return this._dynamicFilterItemProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.DynamicFilterItem; }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            // Routed through the typed helper so that every wrapped record is a
            // NextDbDynamicFilterItem bound to this manager.
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbDynamicFilterItem CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbDynamicFilterItem(ido, this);
        }

        public NextDbDynamicFilterItem CreateDynamicFilter(int filterId)
        {
            NextDbDynamicFilterItem ret = null;
            // These values are positional, not keyed by column name as in AddDynamicFilterItem.
            // filterId fills both the second and third slots, and every other slot is a zero or an
            // empty string.
            object[] data = {0, filterId, filterId, 0, 0, 0, "", 0, ""};

            // This is a direct cast, not "as", so a created object of another type throws instead
            // of yielding null.
            ret = (NextDbDynamicFilterItem) base.CreateAndInsertDataObject<IDbDynamicFilterItem>(data);

            return ret;
        }

        public IDbDynamicFilterItem Get(int id)
        {
            // A null from GetDataObject stays null through the cast, and UpdateDynamicFilterItem
            // relies on that for unknown IDs.
            return (IDbDynamicFilterItem) GetDataObject(id);
        }

        /// <summary>
        /// "new" hides the base InsertObject, so a call made through a DbDataManager reference
        /// reaches the base member instead.
        /// </summary>
        public new IDbDynamicFilterItem InsertObject(object[] data)
        {
            return (IDbDynamicFilterItem) InsertDataObject(data);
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

        public IList<IDbDynamicFilterItem> GetAll()
        {
            return GetAll<IDbDynamicFilterItem>();
        }

        public IEnumerable<IDbDynamicFilterItem> EnumerateAllObjects()
        {
            // Pairs the provider's raw enumeration with Get<IDbDynamicFilterItem> as the
            // converter, so callers receive typed items.
            return new DbObjectsEnumerable<IDbDynamicFilterItem>(
                DataProvider.EnumerateAllObjects(), Get<IDbDynamicFilterItem>);
        }

        #endregion
        
        /// <summary>
        /// Update a DynamicFilter item.  This will only hit the database if at least one of the
        /// properties passed here has changed from the version already being carried by the
        /// item passed in.
        /// </summary>
        /// <param name="filterItemId">The dynamic filter item (that is not a dynamic filter itself).</param>
        /// <param name="filterId">The ID of the row in the DynamicFilter table</param>
        /// <param name="json">JSON serialized representation of this DynamicFilterItem (we query on json, not sql)</param>
        /// <param name="sql">The SQL-serialized representation of this DynamicFilterItem</param>
        /// <param name="operationID">Operation to perform: 0 is Or, 1 is And, 2 is Not (for And, Or negated sql string respectively)...</param>
        /// <param name="includeID">include (2) or include subgroup(s) (1) or exclude (-1)...</param>
        /// <param name="includeFilter">flag to indicate if a filter should be applied to CandidateMatches list</param>
        /// <param name="orderNum">the list (normally 1) in which to include persons</param>
        /// <param name="parent">parent item ID</param>
        public void UpdateDynamicFilterItem(int filterItemId, int filterId, string json, string sql, int operationID, int includeID, int includeFilter, int orderNum, int parent, TableIDMask invalidatingTables)
        {
            // An unknown filterItemId gives null here, and the method then returns without saving
            // or reporting anything.
            IDbDynamicFilterItem item = Get(filterItemId);

            if (item != null)
            {
                // Each field is written only when it differs. For example, if only sql differs,
                // one property is set and Save runs once; if everything matches, nothing is
                // written.
                bool needsSave = false;

                // String != compares by value, so null and "" count as different and trigger a
                // save.
                if (item.FilterItemJson != json)
                {
                    item.FilterItemJson = json;
                    needsSave = true;
                }

                if (item.FilterItemSQL != sql)
                {
                    item.FilterItemSQL = sql;
                    needsSave = true;
                }

                if (item.OperationID != operationID)
                {
                    item.OperationID = operationID;
                    needsSave = true;
                }

                if (item.IncludeID != includeID)
                {
                    item.IncludeID = includeID;
                    needsSave = true;
                }

                if (item.IncludeFilter != includeFilter)
                {
                    item.IncludeFilter = includeFilter;
                    needsSave = true;
                }

                if (item.OrderNum != orderNum)
                {
                    item.OrderNum = orderNum;
                    needsSave = true;
                }

                if (item.ParentItem != parent)
                {
                    item.ParentItem = parent;
                    needsSave = true;
                }

                // invalidatingTables is a TableIDMask here but a long in AddDynamicFilterItem.
                if (item.TableIDMask != invalidatingTables)
                {
                    item.TableIDMask = invalidatingTables;
                    needsSave = true;
                }

                if (needsSave)
                {
                    // One Save persists every field changed above.
                    item.Save();
                }
            }
        }

        public void CopyFilterItemList(int fromFilterItemID, int toFilterItemID)
        {
            try
            {
                // A DataIsNotAvailableException goes to HandleException, and the caller gets no
                // return value that signals the failure.
                DynamicFilterItemProvider.CreateAndCopyFilterItemList(fromFilterItemID, toFilterItemID);
            }
            catch (DataIsNotAvailableException exc)
            {
                HandleException(exc);
            }
        }

        public int AddDynamicFilterItem(int filterID, string json, string sql, int operationID, int includeID, 
            int includeFilter, long invalidatingTables, int parent)
        {
            int filterItemID = 0;
            try
            {
                // The order number comes from the provider before the insert. If either step
                // throws DataIsNotAvailableException, the method returns 0.
                filterItemID = AddDynamicFilterItem(
                    filterID, json, sql, operationID, includeID, includeFilter, invalidatingTables, parent, 
                    DynamicFilterItemProvider.NextOrderNum(filterID, parent));
            }
            catch (DataIsNotAvailableException exc)
            {
                HandleException(exc);
            }
            return filterItemID;
        }

        public int AddDynamicFilterItem(int filterID, string json, string sql, int operationID, int includeID, 
            int includeFilter, long invalidatingTables, int parent, int orderNumber)
        {
            // Keys name the columns to set on the new row. Nothing is written until
            // InsertNewDataObject runs.
            IDictionary<string, object> initialValues = new Dictionary<string, object>();
            initialValues["FilterID"] = filterID;
            initialValues["FilterJson"] = json;
            initialValues["FilterSQL"] = sql;
            initialValues["OperationID"] = operationID;
            initialValues["IncludeID"] = includeID;
            initialValues["IncludeFilter"] = includeFilter;
            initialValues["OrderNum"] = orderNumber;
            initialValues["ParentItem"] = parent;
            // UID always starts empty for items added here.
            initialValues["UID"] = "";
            initialValues["TableDependencyMask"] = invalidatingTables;

            // A null result from the insert becomes 0, the same value the overload above returns
            // on failure, so 0 means no item was created.
            return InsertNewDataObject<IDbDynamicFilterItem>(initialValues)?.ID ?? 0;
        }

        public IEnumerable<long> GetDynamicFilterPersons(int filterID)
        {
            IEnumerable<long> enumerable = null;
            try
            {
                enumerable = DynamicFilterItemProvider.GetDynamicFilterPersons(filterID);
            }
            catch (DataIsNotAvailableException dinae)
            {
                HandleException(dinae);
            }
            // On failure or a null result, callers get an empty sequence and can enumerate without
            // a null check.
            return enumerable ?? Enumerable.Empty<long>();
        }

        public object GetFilterItemJSON(int filterID)
        {
            object json = null;
            try
            {
                json = DynamicFilterItemProvider.GetFilterItemJSON(filterID);
                
            }
            catch (DataIsNotAvailableException dinae)
            {
                HandleException(dinae);
            }
            // Unlike the neighbouring methods, this returns null on failure and has no empty
            // fallback.
            return json;
        }

        public List<System.Tuple<int, string>> GetDynamicFilterItems()
        {
            List<System.Tuple<int, string>> items = null;
            try
            {
                items = DynamicFilterItemProvider.GetDynamicFilterItems();
            }
            catch (DataIsNotAvailableException dinae)
            {
                HandleException(dinae);
            }
            // Falls back to an empty list, so callers never receive null.
            return items ?? new List<System.Tuple<int, string>>();
        }
        
        public void RemoveAllItemsForFilter(int filterID)
        {
            // Items come from a FilterID query, so only rows of this filter are removed.
            foreach (IDbDynamicFilterItem item in GetAllItemsForFilter(filterID))
            {
                // Items with IncludeID 1 also own a provider-side list, which is removed before
                // the item row is.
                if (item.IncludeID == 1)
                {
                    RemoveFilterList(item.ID);
                }
                RemoveObject(item);
            }
        }

        public IEnumerable<IDbDynamicFilterItem> GetAllItemsForFilter(int filterID)
        {
            return GetObjectsByFilter<IDbDynamicFilterItem>("FilterID = ?", new object[] {filterID});
        }

        public void RemoveFilterList(int filterItemID)
        {
            try
            {
                // The provider call is named to act only if a list exists, so an item without one
                // can pass through here too.
                DynamicFilterItemProvider.RemoveFilterListIfExists(filterItemID);
            }
            catch (DataIsNotAvailableException dinae)
            {
                HandleException(dinae);
            }
        }
    }
}
