using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>Interface DynamicFilterItem database manager</summary>
	public interface IDbDynamicFilterItemManager : IDbDataManager
	{
		/// <summary>Gets a data object.</summary>
		/// <param name="id">Dynamic filter item ID</param>
		/// <returns>Data object if it has been found, otherwise <c>null</c></returns>
		IDbDynamicFilterItem Get(int id);

		/// <summary>Adds a dynamic filter item into the manager.</summary>
		/// <param name="data">Object data</param>
		/// <returns>New data object instance if succeded, otherwise </returns>
		IDbDynamicFilterItem InsertObject(object[] data);

		/// <summary>Saves a dynamic filter item.</summary>
		/// <param name="dbDO">Data object to be saved</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool SaveObject(IDbDynamicFilterItem dbDO);

		/// <summary>Removes a dynamic filter item from the manager.</summary>
		/// <param name="dbDO">Data object to be removed</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool RemoveObject(IDbDynamicFilterItem dbDO);

		/// <summary>
		/// Gets all data objects found from manager.
		/// </summary>
		/// <returns>List of data objects</returns>
		IList<IDbDynamicFilterItem> GetAll();

		/// <summary>
		/// Gets all data objects found from manager.
		/// </summary>
		/// <returns>List of data objects</returns>
		IEnumerable<IDbDynamicFilterItem> EnumerateAllObjects();
		
		/// <summary>
		/// invalidatingTables is a raw Int64 here, while UpdateDynamicFilterItem takes a
		/// TableIDMask for the same argument.
		/// </summary>
		int AddDynamicFilterItem(int filterID, string json, string sql, int operationID, int includeID, int includeFilter, Int64 invalidatingTables, int parent);

		/// <summary>
		/// Returns long person ids for one filter.
		/// </summary>
		IEnumerable<long> GetDynamicFilterPersons(int filterID);

		/// <summary>
		/// Returns object, so callers must cast the JSON value.
		/// </summary>
		object GetFilterItemJSON(int filterID);

		/// <summary>
		/// One int and string pair per item.
		/// </summary>
		List<Tuple<int, string>> GetDynamicFilterItems();

		/// <summary>
		/// Takes a filter id, while RemoveFilterList takes a filter item id.
		/// </summary>
		void RemoveAllItemsForFilter(int filterID);

		IEnumerable<IDbDynamicFilterItem> GetAllItemsForFilter(int filterID);

		/// <summary>
		/// Takes orderNum, which AddDynamicFilterItem does not.
		/// </summary>
		void UpdateDynamicFilterItem(int filterItemId, int filterId, string json, string sql, int operationID, int includeID, int includeFilter, int orderNum, int parent, TableIDMask invalidatingTables);

		/// <summary>
		/// Both ids are filter item ids, not filter ids.
		/// </summary>
		void CopyFilterItemList(int fromFilterItemID, int toFilterItemID);

		void RemoveFilterList(int filterItemID);
	}
}
