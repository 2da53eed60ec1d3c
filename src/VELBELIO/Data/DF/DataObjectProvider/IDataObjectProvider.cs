using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>
    /// Generic access to the rows of one table: create, read, filter, enumerate and sort.
    /// Filters are SQL WHERE fragments with positional '?' placeholders.
    /// </summary>
    public interface IDataObjectProvider
    {
        /// <summary>While true (during an import) new rows are written straight to the table.</summary>
        bool CreateObjectWithDirectAccessMode { get; set; }

        long CreateObject();
        void CreateObjectWithID(long id);
        IDataObject CreateAndReturnObjectWithData(IDictionary<string, object> data);

        bool ContainsObject(long id);
        IDataObject GetObject(long id);
        IDataObject GetObject(long id, string[] columns);
        IReadonlyDataObject GetObjectBeforeChanges(IDataObject dataObject);

        /// <summary>Throws ArgumentNullException when no row matches.</summary>
        long GetObjectIDByFilter(string filter, params object[] parameters);
        IDataObject GetObjectByFilter(string filter, params object[] parameters);
        IEnumerable<IDataObject> GetObjectsByFilter(string filter, params object[] parameters);
        IList<long> GetIdOfObjectsByFilter(string filter, bool useMainDb, params object[] parameters);
        long GetNumberOfObjectsByFilter(string filter, params object[] parameters);
        long GetCount();

        /// <summary>
        /// For each matching id, in order, calls isCached(id); when it returns false the row is
        /// loaded and handed to onLoaded.
        /// </summary>
        void GetObjectsByFilter(bool useMainQueue, Func<long, bool> isCached, Action<IDataObject> onLoaded, string filter, params object[] parameters);
        void GetObjectsRange(bool useMainQueue, Func<long, bool> isCached, Action<IDataObject> onLoaded, long startIndex, long count);
        void GetObjectsRangeByFilter(bool useMainQueue, Func<long, bool> isCached, Action<IDataObject> onLoaded, long startIndex, long count, string filter, params object[] parameters);
        void FilterAndProcess(Action<IDataObject> action, string filter, params object[] parameters);
        IEnumerable<IDataObject> EnumerateAllObjects(bool useNonMainAccessor = false, IList<string> columns = null);

        IList<long> GetObjectsIDLinkedToMediaFile(long mediaFileID, long linkTableID);
        IList<long> GetObjectsIDLinkedToMediaFile(long mediaFileID, long linkTableID, string linkTableName);
        IList<IDataObject> GetObjectsLinkedToTag(long tagID, long linkTableID);
        bool IsIdPresentAmongObjectsLinkedToTag(long tagID, long linkTableID, long objectID);

        DateTime GetMaxDateTime(string columnName);
        long GetMaxSyncVersion();

        Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors);
        Task<IUpdatableSortedDataProvider> GetSorted(List<JoinedTableDescription> joinedTables, List<SortDescriptor> sortDescriptors, string filter, string idField, params object[] parameters);

        /// <summary>Lets the provider reuse a row the manager already holds before reading the table.</summary>
        void SetExternalCacheDelegate(Func<long, IDataObject> getCached);

        /// <summary>Flushes pending writes of this table so raw SQL sees them.</summary>
        void Commit();
    }
}
