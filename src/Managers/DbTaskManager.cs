/*
 * Manages task records over a task provider and wraps each raw object in a NextDbTask bound to
 * this manager. A task points at another object through a LinkID and LinkTableID pair, and the
 * pair 0 and -1 marks an unlinked task. TaskData and IDbTask are converted in both directions,
 * with DefaultDate standing for "no due date". TaskSaved fires after the base OnSaved handling.
 * The extended interface narrows provider IDs to int.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Events;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Utils;

using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbTaskManager : DbDataManager, IDbTaskManager, IExtendedDbTaskManager
    {
        private ITaskProvider _taskProvider;
        public DbTaskManager(IVelbelioDatabaseNext nextDB, ITaskProvider taskProvider) : base(nextDB)
        {
            _taskProvider = taskProvider;

            HistoryCommandDescriptionBuilder = ((IVelbelioHistoryCommandDescBuilderFactory)nextDB).CreateBuilderForManager<DbTaskManager>();
            OnProviderSetup(_taskProvider);
        }

        public event EventHandler<DataEventArgs> TaskSaved;

        #region Properties

        protected override IDataObjectProvider DataProvider => TaskProvider;

        public ITaskProvider TaskProvider => _taskProvider;

        protected override IDbDataObjectMetaData MetaData => NextDbUtil.Task;

        /// <summary>
        /// A TaskSaved subscriber alone is enough to make this true, even when the base value is
        /// false.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled => base.HaveOnSavedToBeCalled || TaskSaved != null;

        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }
        #endregion

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            TaskSaved?.Invoke(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido) => CreateDbDataObjectImpl(ido);

        private NextDbTask CreateDbDataObjectImpl(IDataObject ido) => new NextDbTask(ido, this);

        #region IDbTaskManager
        /// <summary>
        /// Sentinel for a missing due date in both conversion directions. A real due date of
        /// exactly 1 January 2000 is therefore read back as null.
        /// </summary>
        internal static readonly DateTime DefaultDate = new DateTime(2000, 1, 1);

        public IDbTask Get(int id) => (IDbTask)GetDataObject(id);

        public IDbTask InsertObject(object[] data) => (IDbTask)InsertDataObject(data);

        public bool SaveObject(IDbTask dbDO) => SaveDataObject(dbDO);

        public bool RemoveObject(IDbTask dbDO) => RemoveDataObject(dbDO);

        public IDbTask CreateTask() => CreateTask(string.Empty);

        public IDbTask CreateTask(string taskText) => CreateTask(taskText, 0);

        /// <summary>
        /// Link ID 0 and link table -1 create an unlinked task that GetUnlinkedTasks will return.
        /// The clock is read twice, once encoded by NextDbUtil.EncodeDateTime and once raw, so the
        /// two values can differ slightly.
        /// </summary>
        public IDbTask CreateTask(string taskText, int priority)
        {
            var data = new object[] { 0, 0, -1, 0, priority, NextDbUtil.EncodeDateTime(DateTimeProvider.Instance.CurrentUTC), 0, false, false, taskText, DateTimeProvider.Instance.CurrentUTC, NextDB.SyncVersionManager.Version, string.Empty};
            return CreateAndInsertDataObject<IDbTask>(data);
        }

        public IDbTask CreateTask(IDbDataObject dataObject)
        {
            return CreateTask(string.Empty, dataObject);
        }

        public IDbTask CreateTask(string taskText, IDbDataObject dataObject)
        {
            // A null object returns null instead of falling back to an unlinked task.
            if (dataObject == null) return null;

            // The link slots take the object's ID and LinkTableID, and priority is fixed at 0.
            var data = new object[] { 0, dataObject.ID, dataObject.Table.LinkTableID, 0, 0, NextDbUtil.EncodeDateTime(DateTimeProvider.Instance.CurrentUTC), 0, false, false, taskText, DateTimeProvider.Instance.CurrentUTC, NextDB.SyncVersionManager.Version, string.Empty};
            return CreateAndInsertDataObject<IDbTask>(data);
        }

        /// <summary>
        /// Copies four fields, turns a null DueDate into DefaultDate, and then calls Save so the
        /// change is persisted before the same dest is returned.
        /// </summary>
        public IDbTask InitializeDbTaskWithTaskData(IDbTask dest, TaskData src)
        {
            dest.Complete   = src.Complete;
            dest.DueDate    = (src.DueDate.HasValue) ? src.DueDate.Value : DefaultDate;
            dest.Priority   = src.Priority;
            dest.Text       = src.Text;

            dest.Save();
            return dest;
        }

        public static TaskData InitializeTaskDataWithDbTask(TaskData dest, IDbTask src)
        {
            dest.Complete = src.Complete;
            // This is the reverse of the mapping above. For example, a stored date of 2000-01-01
            // becomes null, while 2024-05-03 is copied as is.
            dest.DueDate = (src.DueDate != DefaultDate) ? src.DueDate : (DateTime?)null;
            dest.Priority = src.Priority;
            dest.Text = src.Text;

            return dest;
        }

        public IList<IDbTask> GetTasks(IDbDataObject dataObject) => GetTasks(dataObject.ID, dataObject.Table.LinkTableID);
        /// <summary>
        /// Queries the same 0 and -1 link pair that CreateTask(string, int) writes.
        /// </summary>
        public IList<IDbTask> GetUnlinkedTasks() => GetTasks(0, -1);

        protected IList<IDbTask> GetTasks(int objId, int linkTableId)
        {
            return GetAll<IDbTask>(new KeyValuePair<string, object>("LinkID", objId), new KeyValuePair<string, object>("LinkTableID", linkTableId));
        }
        
        /// <summary>
        /// Builds NextDbTask objects directly through CreateDbDataObjectImpl for each provider
        /// item, instead of going through Get.
        /// </summary>
        public IEnumerator<IDbTask> EnumerateAllObjects() => new DbObjectsEnumerator<IDbTask>(DataProvider.EnumerateAllObjects().GetEnumerator(), CreateDbDataObjectImpl);

        #region IExtendedDbTaskManager

        public IEnumerable<int> GetTaskIdsByTagId(int tagId)
        {
            // Each provider ID is cast to int, and the projection is evaluated lazily when the
            // caller enumerates it.
            return _taskProvider.GetTaskIdsByTagId(tagId).Select(x => (int)x);
        }
        
        public IList<Tuple<int, string>> GetTaskInfoForSpellCheck()
        {
            // Item1 is cast to int and the text is kept as it is. The result is materialized into
            // a list immediately.
            return TaskProvider.GetTaskInfoForSpellCheck().Select(x => new Tuple<int, string>((int)x.Item1, x.Item2)).ToList();
        }

        #endregion IExtendedDbTaskManager

        public IList<IDbTask> GetAll()
        {
            return GetAll<IDbTask>();
        }

        #endregion
    }
}
