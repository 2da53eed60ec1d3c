using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>Interface for Next-DB managers</summary>
	/// <remarks>This interface should not be partially implemented - it's common base for all data types</remarks>
  public interface IDbDataManager
	{
		event EventHandler<DataEventArgs> Saving;
		event EventHandler<DataEventArgs> Saved; // user editable
		event EventHandler<DataEventArgs> PostSaved; // user editable

		/// <summary>
		/// Database this manager works on.
		/// </summary>
		IVelbelioDatabaseNext NextDB { get; }
		bool Importing { get; }

		/// <summary>
		/// Metadata describing this manager's objects.
		/// </summary>
		IDbDataObjectMetaData ObjectMetaData { get; }

		/// <summary>Gets a data object.</summary>
		/// <param name="id">Data object ID</param>
		/// <returns>Data object if it has been found, otherwise <c>null</c></returns>
		IDbDataObject GetDataObject(int id);

		/// <summary>Adds a direct descendant into the manager.</summary>
		/// <param name="data">Object data</param>
		/// <returns>New data object instance if succeded, otherwise <c>null</c></returns>
		IDbDataObject InsertDataObject(object[] data);

		/// <summary>Adds a direct descendant into the manager.</summary>
		/// <param name="data">Object data</param>
		/// <returns>New data object instance if succeded, otherwise <c>null</c></returns>
		IDbDataObject InsertDataObject(IDictionary<string, object> data);




		/// <summary>Saves a data object.</summary>
		/// <param name="dbDO">Data object to be saved</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool SaveDataObject(IDbDataObject dbDO);

		/// <summary>Removes a data object from the manager.</summary>
		/// <param name="dbDO">Data object to be removed</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool RemoveDataObject(IDbDataObject dbDO);

		/// <summary>Gets the object count.</summary>
		/// <returns>The object count</returns>
		int ObjectsCount { get; }

		/// <summary>Since Manager is used for importing, additional changes are noted into object change list.</summary>
		bool Syncing { get; set; }

    IDbDataObject GetLinkedObject(IDbLinkObject linkObject);

		/// <summary>
		/// Date-range queries: GetUpdatedObjects returns objects, the next two only int ids.
		/// </summary>
		IList<IDbDataObject> GetUpdatedObjects(DateTime begin, DateTime end);
    IList<int> GetUpdatedObjectsId(DateTime begin, DateTime end);

    IList<int> GetCreatedObjectsIdBetweenUpdateDates(DateTime date, DateTime end);

		/// <summary>
		/// Same kind of query by sync version range instead of dates; versions are long.
		/// </summary>
		IList<int> GetUpdatedObjectsIdBetweenSyncVersions(long begin, long end);

		/// <summary>
		/// Two forms of the full set: an enumerable to walk, and a list.
		/// </summary>
		IEnumerable<IDbDataObject> EnumerateAllObjects();

  	IList<IDbDataObject> GetAll();

		/// <summary>
		/// Checks an id without fetching the object.
		/// </summary>
		bool ContainsObject(int id);




		/// <summary>Initialize importing process. If you want to receive ImportFinish events,you need to call this.</summary>
		void BeginImporting();

	  /// <summary>End importing process.</summary>
		/// <param name="bCanceled">Whether the importing was canceled.</param>
    void EndImporting(bool bCanceled = false);

	  /// <summary>
	  /// Handlers are registered per object id; unregister with the same id and handler pair.
	  /// </summary>
	  void RegisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler);

	  void UnregisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler);

		///<summary>
		/// Sets the exception notifyee(uses for debugging SQLite exception)
		///</summary>
		///<param name="notifyee"></param>
		void SetExceptionNotifyee(IExceptionNotifyee notifyee);

		///<summary>
		/// Gets the exception notifyee(uses for debugging SQLite exception)
		///</summary>
		///<returns> IExceptionNotifyee</returns>
		IExceptionNotifyee GetExceptionNotifyee();

		/// <summary>
		/// Same name as ForceCleanup on IVelbelioDatabaseNext.
		/// </summary>
		void ForceCleanup();

		/// <summary>
		/// Takes a single cached id.
		/// </summary>
		void CleanCachedData(int idCached);
	}
}
