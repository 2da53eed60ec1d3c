/*
 * Declares the task manager. It covers fetching, saving and removing tasks, five creation
 * overloads, filling a task from TaskData, and listing tasks per data object, unlinked, all at
 * once or by tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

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

        /// <summary>
        /// The five overloads combine optional text, priority and a linked data object. No overload
        /// takes both a priority and an object.
        /// </summary>
        IDbTask CreateTask();
        IDbTask CreateTask(string taskText);
        IDbTask CreateTask(string taskText, int priority);
        IDbTask CreateTask(string taskText, IDbDataObject dataObject);
        IDbTask CreateTask(IDbDataObject dataObject);
        /// <summary>
        /// Returns the filled task, like the publication initializer and unlike the repository one.
        /// </summary>
        IDbTask InitializeDbTaskWithTaskData(IDbTask dest, TaskData src);
        IList<IDbTask> GetTasks(IDbDataObject dataObject);
        IList<IDbTask> GetUnlinkedTasks();
        IList<IDbTask> GetAll();
        IEnumerator<IDbTask> EnumerateAllObjects();
        IEnumerable<int> GetTaskIdsByTagId(int tagId);
    }
}
