/*
 * Declares task storage: lookup, insertion, save and removal by id, and creation either standalone
 * or for a data object. Tasks can be initialized from TaskData and listed per data object, as
 * unlinked tasks, or all together. TaskSaved notifies subscribers.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbTaskManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> TaskSaved;
        ITaskProvider TaskProvider { get; }

        IDbTask Get(int id);
        IDbTask InsertObject(object[] data);
        bool SaveObject(IDbTask dbDO);
        bool RemoveObject(IDbTask dbDO);

        IDbTask CreateTask();

        IDbTask CreateTask(IDbDataObject dataObject);

        IDbTask InitializeDbTaskWithTaskData(IDbTask dest, TaskData src);
        IList<IDbTask> GetTasks(IDbDataObject dataObject);
        IList<IDbTask> GetUnlinkedTasks();
        IList<IDbTask> GetAll();

        /// <summary>
        /// Returns an IEnumerator rather than an IEnumerable, so callers step through it with
        /// MoveNext and cannot use foreach.
        /// </summary>
        IEnumerator<IDbTask> EnumerateAllObjects();
    }
}
