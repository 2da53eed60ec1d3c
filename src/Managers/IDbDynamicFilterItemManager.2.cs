/*
 * Contract for storing dynamic filter items. It has generic get, insert, save, remove and
 * enumerate methods, plus filter-specific operations that add, update, copy and remove items and
 * read a filter's persons and JSON.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using System;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>
	/// This interface is supposed to provide dynamic filter item management functionality for model.
	/// </summary>
	public interface IDbDynamicFilterItemManager: IDbDataManager
    {
		#region General methods
        IDbDynamicFilterItem Get(int id);
        /// <summary>
        /// Builds an item from a raw value array rather than from typed arguments.
        /// </summary>
        IDbDynamicFilterItem InsertObject(object[] data);
		bool SaveObject(IDbDynamicFilterItem dbDO);
		bool RemoveObject(IDbDynamicFilterItem dbDO);
		IList<IDbDynamicFilterItem> GetAll();
		IEnumerable<IDbDynamicFilterItem> EnumerateAllObjects();
		#endregion

		#region not ported methods
		/// <summary>
		/// Takes invalidatingTables as a plain long and has no orderNum, whereas
		/// UpdateDynamicFilterItem takes a TableIDMask and an order number; returns an int.
		/// </summary>
		int AddDynamicFilterItem(int filterID, string json, string sql, int operationID, int includeID, int includeFilter, long invalidatingTables, int parent);
		IEnumerable<long> GetDynamicFilterPersons(int filterID);
		object GetFilterItemJSON(int filterID);
		List<Tuple<int, string>> GetDynamicFilterItems();
		void RemoveAllItemsForFilter(int filterID);
		IEnumerable<IDbDynamicFilterItem> GetAllItemsForFilter(int filterID);
		void UpdateDynamicFilterItem(int filterItemId, int filterId, string json, string sql, int operationID, int includeID, int includeFilter, int orderNum, int parent, TableIDMask invalidatingTables);
		void CopyFilterItemList(int fromFilterItemID, int toFilterItemID);
		void RemoveFilterList(int filterItemID);
		#endregion
	}
}
