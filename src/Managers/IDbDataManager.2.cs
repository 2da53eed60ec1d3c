using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Base contract shared by every table manager: lookup by id, insert from a raw row, save,
    /// remove, counting, change tracking and import mode. The typed managers below add typed
    /// versions of the same operations.
    /// </summary>
    public interface IDbDataManager
    {
        /// <summary>
        /// Save notifications come in three stages, Saving, Saved and PostSaved, and handlers may
        /// rely on that order.
        /// </summary>
        event EventHandler<DataEventArgs> Saving;
        event EventHandler<DataEventArgs> Saved;
        event EventHandler<DataEventArgs> PostSaved;
        IVelbelioDatabaseNext NextDB { get; }
        bool Importing { get; }
        IDbDataObjectMetaData ObjectMetaData { get; }
        IDbDataObject GetDataObject(int id);

        /// <summary>
        /// Takes the raw column values of one row as an object array, so the order of values must
        /// match the table's column layout.
        /// </summary>
        IDbDataObject InsertDataObject(object[] data);

        bool SaveDataObject(IDbDataObject dbDO);

        bool RemoveDataObject(IDbDataObject dbDO);

        int ObjectsCount { get; }

        /// <summary>
        /// Settable from outside, unlike Importing, which only BeginImporting and EndImporting
        /// change.
        /// </summary>
        bool Syncing { get; set; }

        IDbDataObject GetLinkedObject(IDbLinkObject linkObject);

        /// <summary>
        /// Returns loaded objects; use GetUpdatedObjectsId when only the ids are needed, to avoid
        /// loading every object into memory.
        /// </summary>
        IList<IDbDataObject> GetUpdatedObjects(DateTime begin, DateTime end);

        /// <summary>
        /// Gets a list of objects that have been updated between the 2 time periods.
        /// Returns a list of ID's for use with GetDataObject(int id)
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        IList<int> GetUpdatedObjectsId(DateTime begin, DateTime end);

        /// <summary>
        /// Gets a list of ID's for objects that have a UpdateDate between the two passed in dates and also have
        /// a CreateDate greater than the passed in date.
        /// </summary>
        /// <param name="date"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        IList<int> GetCreatedObjectsIdBetweenUpdateDates(DateTime date, DateTime end);

        /// <summary>
        /// Yields objects one at a time instead of building a whole list as GetAll does.
        /// </summary>
        IEnumerable<IDbDataObject> EnumerateAllObjects();

        /// <summary>
        /// Use with caution this loads all the IDbDataObjects in memory
        /// </summary>
        /// <returns></returns>
        IList<IDbDataObject> GetAll();

        bool ContainsObject(int id);
        /// <summary>
        /// Pair every BeginImporting with an EndImporting, including on failure, so that Importing
        /// is reset afterwards.
        /// </summary>
        void BeginImporting();

        /// <summary>
        /// Pass true for bCanceled when the import was abandoned part way through.
        /// </summary>
        void EndImporting(bool bCanceled = false);

        /// <summary>
        /// Registers a save handler for one object id only; unregister it with the same id and the
        /// same handler instance.
        /// </summary>
        void RegisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler);

        void UnregisterWeakOnSaveHandler(int objectID, EventHandler<DataEventArgs> handler);
    }
}
