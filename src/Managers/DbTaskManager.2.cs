/*
 * Manages tasks. Each task row stores a LinkID and LinkTableID pair that ties it to at most one
 * object. A task with LinkID 0 and LinkTableID -1 is unlinked: CreateTask() writes that pair and
 * GetUnlinkedTasks queries it. Due dates move between IDbTask and TaskData through two mapping
 * methods, which store DefaultDate to mean that there is no due date. Typed CRUD calls pass
 * through to the base manager, and TaskSaved is raised after the base save handling.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbTaskManager : DbDataManager, IDbTaskManager, IExtendedDbTaskManager
    {
        ITaskProvider _taskProvider;
        /// <summary>
        /// Stored in DueDate when TaskData has no due date, and read back as null. In a round trip,
        /// null becomes 2000-01-01 and then null again. A real due date of exactly midnight on that
        /// day also reads back as null.
        /// </summary>
        internal static readonly DateTime DefaultDate = new DateTime(2000, 1, 1);

        public DbTaskManager(IVelbelioDatabaseNext nextDB, ITaskProvider taskProvider)
            : base(nextDB)
        {
            _taskProvider = taskProvider;
        }

        protected override VELBELIO.Data.DF.DataObjectProvider.IDataObjectProvider DataProvider
        {
            get { return TaskProvider; }
        }

        public VELBELIO.Data.DF.DataObjectProvider.ITaskProvider TaskProvider
        {
            get { return _taskProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Task; }
        }

        public event EventHandler<DataEventArgs> TaskSaved;
        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                // A subscriber to TaskSaved is enough on its own to make the base call OnSaved.
                return base.HaveOnSavedToBeCalled || TaskSaved != null;
            }
        }
        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The base handling runs first, and the local copy keeps the delegate from turning
            // null between the check and the call.
            EventHandler<DataEventArgs> h = TaskSaved;
            if (h != null)
                h(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        NextDbTask CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbTask(ido, this);
        }

        public IDbTask Get(int id)
        {
            return (IDbTask)GetDataObject(id);
        }

        public IDbTask InsertObject(object[] data)
        {
            return (IDbTask)InsertDataObject(data);
        }

        public bool SaveObject(IDbTask dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbTask dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public IDbTask CreateTask()
        {
            // The second and third values fill the slots that the other overload fills with the
            // object's ID and LinkTableID. Here they are 0 and -1, the pair that GetUnlinkedTasks
            // queries. The sixth value is the current UTC time passed through
            // NextDbUtil.EncodeDateTime.
            object[] data = new object[] { 0, 0, -1, 0, 0, NextDbUtil.EncodeDateTime(DateTimeProvider.Instance.CurrentUTC), 0, false, false, string.Empty, DateTimeProvider.Instance.CurrentUTC, string.Empty };
            return CreateAndInsertDataObject<IDbTask>(data);
        }

        public IDbTask CreateTask(IDbDataObject dataObject)
        {
            // A null object inserts nothing and returns null.
            if (dataObject == null)
                return null;

            object[] data = new object[] { 0, dataObject.ID, dataObject.Table.LinkTableID, 0, 0, NextDbUtil.EncodeDateTime(DateTimeProvider.Instance.CurrentUTC), 0, false, false, string.Empty, DateTimeProvider.Instance.CurrentUTC, string.Empty };
            return CreateAndInsertDataObject<IDbTask>(data);
        }

        public IDbTask InitializeDbTaskWithTaskData(IDbTask dest, TaskData src)
        {
            // Copies four fields and then calls Save, so the task is written to storage. The
            // static reverse method below only copies and does not save.
            dest.Complete = src.Complete;
            dest.DueDate = src.DueDate.HasValue ? src.DueDate.Value : DefaultDate;
            dest.Priority = src.Priority;
            dest.Text = src.Text;
            dest.Save();
            return dest;
        }

        public static TaskData InitializeTaskDataWithDbTask(TaskData dest, IDbTask src)
        {
            dest.Complete = src.Complete;
            // Equality with DefaultDate is the only test for a missing date.
            dest.DueDate = src.DueDate == DefaultDate ? null : new Nullable<DateTime>(src.DueDate);
            dest.Priority = src.Priority;
            dest.Text = src.Text;
            return dest;
        }

        public IList<IDbTask> GetTasks(IDbDataObject dataObject)
        {
            // dataObject must not be null. Its ID and its table's LinkTableID form the lookup
            // pair.
            return GetTasks(dataObject.ID, dataObject.Table.LinkTableID);
        }

        public IList<IDbTask> GetUnlinkedTasks()
        {
            // Matches the 0 and -1 pair that CreateTask() writes.
            return GetTasks(0, -1);
        }

        protected IList<IDbTask> GetTasks(int objId, int linkTableId)
        {
            KeyValuePair<string, object>[] query = 
            { 
                new KeyValuePair<string, object>("LinkID", objId),
                new KeyValuePair<string, object>("LinkTableID", linkTableId),
            };
            // A task is returned only when both fields match exactly.
            return GetAll<IDbTask>(query);
        }

        public new IEnumerator<IDbTask> EnumerateAllObjects()
        {
            // Each provider row is wrapped as a NextDbTask only when the enumerator reaches it.
            return new DbObjectsEnumerator<IDbTask>(DataProvider.EnumerateAllObjects().GetEnumerator(), CreateDbDataObjectImpl);
        }

        public IList<Tuple<int, string>> GetTaskInfoForSpellCheck()
        {
            // The first item of each provider tuple is narrowed to int with an explicit cast.
            return TaskProvider.GetTaskInfoForSpellCheck().Select(x => new Tuple<int, string>((int)x.Item1, x.Item2)).ToList();
        }

        public new IList<IDbTask> GetAll()
        {
            return base.GetAll<IDbTask>();
        }
    }
}
