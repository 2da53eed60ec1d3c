/*
 * Wraps an IDataObject row as a task that points at another record through a link ID and a link
 * table ID. Property reads and writes go straight to the wrapped DataObject by column title. Dates
 * are kept as Int32 values converted through NextDbUtil.EncodeDateTime and DecodeDateTime. The
 * IDbTaskManager passed to the constructor serves as the record's data manager and resolves the
 * linked object, while attaching a target writes both link columns and saves at once.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using System;
using System.Text;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbTask : NextDbUpdateCreateSyncRecord, IDbTask
    {
        /// <summary>
        /// Column titles used as keys into DataObject; the CreateDate title comes from the base
        /// class.
        /// </summary>
        public const string ColumnTitleLinkID = "LinkID";
        public const string ColumnTitleLinkTableID = "LinkTableID";
        public const string ColumnTitleTaskPriority = "TaskPriority";
        public const string ColumnTitleDueDate = "DueDate";
        public const string ColumnTitleComplete = "Complete";
        public const string ColumnTitleSystemTask = "SystemTask";
        public const string ColumnTitleTaskText = "TaskText";

        private IDbTaskManager _manager;

        public NextDbTask(IDataObject dataObj, IDbTaskManager manager) : base(dataObj)
        {
            _manager = manager;
        }

        /// <summary>
        /// All instances share the single static metadata object.
        /// </summary>
        protected override IDbRecordMetaData GetMetaData() => MetaData;

        public static NextDbTaskMetaData MetaData = new NextDbTaskMetaData();

        public override IDbDataManager DbDataManager => _manager;

        int IDbLinkObject.LinkId
        {
            get { return GetInt32Data(ColumnTitleLinkID); }
            // Unlike Attach, setting the link columns directly does not call Save.
            set { DataObject[ColumnTitleLinkID] = value; }
        }

        int IDbLinkObject.TableId
        {
            get { return GetInt32Data(ColumnTitleLinkTableID); }
            set { DataObject[ColumnTitleLinkTableID] = value; }
        }

        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            get { return _manager.GetLinkedObject(this); }
            // Assigning a linked object goes through Attach, so it also saves the record.
            set { ((IDbTask)this).Attach(value); }
        }

        public override DateTime CreateDate
        {
            // Reads the stored Int32 and decodes it; the explicit IDbTask.CreateDate getter below
            // reuses this.
            get { return NextDbUtil.DecodeDateTime(GetInt32Data(ColumnTitleCreateDate)); }
            set { DataObject[ColumnTitleCreateDate] = NextDbUtil.EncodeDateTime(value); }
        }

        int IDbTask.Priority
        {
            get { return GetInt32Data(ColumnTitleTaskPriority); }
            set { DataObject[ColumnTitleTaskPriority] = value; }
        }

        DateTime IDbTask.CreateDate
        {
            get { return CreateDate; }
            set { DataObject[ColumnTitleCreateDate] = NextDbUtil.EncodeDateTime(value); }
        }

        DateTime IDbTask.DueDate
        {
            get { return NextDbUtil.DecodeDateTime(GetInt32Data(ColumnTitleDueDate)); }
            set { DataObject[ColumnTitleDueDate] = NextDbUtil.EncodeDateTime(value); }
        }

        bool IDbTask.HasDueDate
        {
            // A stored 0 means no due date.
            get { return GetInt32Data(ColumnTitleDueDate) != 0; }
            // Only false has an effect, and it writes 0. Setting true leaves the column unchanged,
            // so a due date appears only when DueDate is assigned.
            set { if (!value) DataObject[ColumnTitleDueDate] = 0; }
        }

        bool IDbTask.Complete
        {
            // Unboxing cast: the column must hold a boxed bool, or the cast throws.
            get { return (bool)DataObject[ColumnTitleComplete]; }
            set { DataObject[ColumnTitleComplete] = value; }
        }

        string IDbTask.Text
        {
            // A null column reads as an empty string, and a null assignment is stored as an empty
            // string.
            get { return (string)DataObject[ColumnTitleTaskText] ?? String.Empty; }
            set { DataObject[ColumnTitleTaskText] = value ?? String.Empty; }
        }

        bool IDbTask.SystemTask
        {
            get { return (bool)DataObject[ColumnTitleSystemTask]; }
            set { DataObject[ColumnTitleSystemTask] = value; }
        }

        void IDbTask.Attach(IDbDataObject dataObject)
        {
            DataObject[ColumnTitleLinkID] = dataObject.ID;
            // The target must also implement IDbDataObjectMetaData, or this cast throws. Save runs
            // only after both link columns are written.
            DataObject[ColumnTitleLinkTableID] = ((IDbDataObjectMetaData)dataObject).Table.LinkTableID;
            Save();
        }

        //
        // Summary:
        //     Implements IComparable on Tasks
        int IComparable.CompareTo(object obj)
        {
            // Orders tasks by their ToString text with string.CompareTo, which is
            // culture-sensitive. Any other object, including null, fails the pattern and throws
            // ArgumentException naming this type.
            if (obj is IDbTask t)
                return ToString().CompareTo(t.ToString());

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(sb.ToString());
        }
    }
}
