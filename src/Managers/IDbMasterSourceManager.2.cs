using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using MyFamily.Shared;
using MyFamily.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Sources;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for master sources, the source records that citations refer to.
    /// </summary>
    public interface IDbMasterSourceManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> SourceSaved;

        IMasterSourceProvider MasterSourceProvider { get; }

        IDbMasterSource CreateMasterSource();

        IDbMasterSource Get(int id);

        IDbMasterSource InsertObject(object[] data);

        bool SaveObject(IDbMasterSource dbDO);

        bool RemoveObject(IDbMasterSource dbDO);

        /// <summary>
        /// Get the total number of master sources in the database
        /// </summary>
        int MasterSourceCount { get; }

        /// <summary>
        /// Copies the fields of src into dest, which must already exist.
        /// </summary>
        void InitializeDbMasterSourceWithMasterSourceData(IDbMasterSource dest, MasterSourceData src);
        /// <summary>
        /// Returns the master sources that reference the given repository.
        /// </summary>
        IList<IDbMasterSource> AssociatedMasterSources(IDbRepository repository);

        /// <summary>
        /// Return the IDbMasterSource items that have the media file directly linked.
        /// </summary>
        /// <param name="mediaFileID"></param>
        /// <returns></returns>
        IList<int> GetObjectIDsWhichContainsMedia(int mediaFileID);
        /// <summary>
        /// Given the media file ID, return all the IDbMedium linked object IDs that are linked to an IDbPersonSource
        /// </summary>
        /// <param name="mediaFileID"></param>
        /// <returns></returns>
        IList<int> GetAssociatedSourceObjectIDsWhichContainsMedia(int mediaFileID);
        /// <summary>
        /// This gets a source title sorted sorted list of source titles asynchronously
        /// </summary>
        /// <param name="formatter"></param>
        /// <returns></returns>
        Task<IDbUpdatableMasterSourceSortedList> GetSortedByTitle(FormatInfo formatter, bool isAscending = true);

        /// <summary>
        /// Yields master sources one at a time instead of loading them all.
        /// </summary>
        IEnumerable<IDbMasterSource> EnumerateAllObjects();

        /// <summary>
        /// Filters database table by sql filter, and executes the action on the filtered elements.
        /// </summary>
        /// <param name="action">The action that will be executed on the items</param>
        /// <param name="sqlFilter">string representing an sql filter on this database table</param>
        /// <param name="parameters">parameters to select filter string, if any</param>
        void FilterAndProcess(Action<IDbMasterSource> action, string sqlFilter, params object[] parameters);

        /// <summary>
        /// Use with caution this loads all the IDbMasterSource in memory.
        /// </summary>
        /// <returns></returns>
        IList<IDbMasterSource> GetAll();
        /// <summary>
        /// Returns ids only, a lighter alternative to GetAll.
        /// </summary>
        IList<int> GetAllIDs();

        /// <summary>
        /// Source types listed in excludeList are left out of the count; pass none to count every
        /// master source.
        /// </summary>
        int GetCountWithSourceTypeFilter(params SourceType[] excludeList);
    }
}
