/*
 * Declares repository storage: lookup by id, insertion from a raw object array, save and removal
 * that report success as bool, and creation and initialization of a repository from
 * RepositoryData. Saves are announced through RepositorySaved. Reading is offered as a lazy
 * enumeration, a full list, a list of ids, and an asynchronous name-sorted list.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using TaldaTor.Shared.Interfaces;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbRepositoryManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> RepositorySaved;
        IRepositoryProvider RepositoryProvider { get; }

        IDbRepository Get(int id);
        IDbRepository InsertObject(object[] data);
        bool SaveObject(IDbRepository dbDO);
        bool RemoveObject(IDbRepository dbDO);

        IDbRepository CreateRepository();

        void InitializeDbRepositoryWithRepositoryData(IDbRepository dest, RepositoryData src);

        int RepositoryCount { get; }

        /// <summary>
        /// Returns a Task, so callers must await it before reading the sorted list. The order is
        /// ascending unless isAscending is false.
        /// </summary>
        Task<IDbUpdatableRepositorySortedList> GetSortedByName(bool isAscending = true);

        IEnumerable<IDbRepository> EnumerateAllObjects();
        IList<IDbRepository> GetAll();

        //get IDs of all repositories
        IList<int> GetAllIDs();
    }
}
