/*
 * Declares the repository data manager. It covers creation with or without a name, lookup, saving,
 * removal, filling from RepositoryData, counts and an async list sorted by name, plus a provider
 * and a save event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbRepositoryManager : IDbDataManager
    {
        event System.EventHandler<VELBELIO.Data.DB.DataEventArgs> RepositorySaved;
        IRepositoryProvider RepositoryProvider { get; }

        IDbRepository Get(int id);
        IDbRepository InsertObject(object[] data);
        bool SaveObject(IDbRepository dbDO);
        bool RemoveObject(IDbRepository dbDO);

        IDbRepository CreateRepository();
        IDbRepository CreateRepository(string name);
        /// <summary>
        /// Returns void, unlike the publication and task initializers, so callers keep their own
        /// dest reference.
        /// </summary>
        void InitializeDbRepositoryWithRepositoryData(IDbRepository dest, RepositoryData src);

        int RepositoryCount { get; }

        /// <summary>
        /// Ascending by default; the result is an updatable repository sorted list.
        /// </summary>
        Task<IDbUpdatableRepositorySortedList> GetSortedByName(bool isAscending = true);
        IEnumerable<IDbRepository> EnumerateAllObjects();
        IList<IDbRepository> GetAll();
        IList<int> GetAllIDs();
    }
}
