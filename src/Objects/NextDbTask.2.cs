/*
 * Wraps a data object row as a task record and exposes it through IDbTask and IDbLinkObject.
 * Columns are read and written by title. CreateDate and DueDate are stored as integers encoded by
 * NextDbUtil and decoded on read, while UpdateDate is stored as a DateTime. Attaching a task to
 * another data object writes that object's ID and link table ID and then saves at once; the
 * LinkedDataObject setter takes the same path. The manager given to the constructor serves as
 * DbDataManager and resolves the linked object.
 */
using System;
using System.Text;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Shared;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbTask : NextDbRecord, IDbTask
    {
        #region Public Fields

        /// <summary>
        /// Metadata shared by every task record and returned by GetMetaData.
        /// </summary>
        public static NextDbTaskMetaData MetaData = new NextDbTaskMetaData();

        public const string ColumnTitleLinkID = "LinkID";
        public const string ColumnTitleLinkTableID = "LinkTableID";
        public const string ColumnTitleTaskPriority = "TaskPriority";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleDueDate = "DueDate";
        public const string ColumnTitleComplete = "Complete";
        public const string ColumnTitleSystemTask = "SystemTask";
        public const string ColumnTitleTaskText = "TaskText";
        public const string ColumnTitleUpdateDate = "UpdateDate";

        #endregion Public Fields

        #region Public Constructors

        public NextDbTask(IDataObject dataObj, IDbTaskManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        #endregion Public Constructors

        #region Public Properties

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        public override DateTime CreateDate
        {
            get
            {
                // Read through GetInt32Data and decoded, so the cell holds the encoded integer
                // rather than a DateTime. The setter writes the EncodeDateTime result back.
                return NextDbUtil.DecodeDateTime(this.GetInt32Data(ColumnTitleCreateDate));
            }
            set
            {
                this.DataObject[ColumnTitleCreateDate] = NextDbUtil.EncodeDateTime(value);
            }
        }

        public override DateTime UpdateDate
        {
            get
            {
                // Unlike CreateDate, this column holds a DateTime directly and is unboxed; a null
                // cell makes the cast throw.
                return (DateTime)DataObject[ColumnTitleUpdateDate];
            }
            set
            {
                this.DataObject[ColumnTitleUpdateDate] = value;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        #endregion Protected Methods

        #region Implementation of IDbLinkObject

        int IDbLinkObject.LinkId
        {
            get { return this.GetInt32Data(ColumnTitleLinkID); }
            set { this.DataObject[ColumnTitleLinkID] = value; }
        }

        int IDbLinkObject.TableId
        {
            get { return this.GetInt32Data(ColumnTitleLinkTableID); }
            set { this.DataObject[ColumnTitleLinkTableID] = value; }
        }

        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            // The manager resolves the target object from this task's link columns. Assigning a
            // value calls Attach, which also saves the task.
            get { return (this._manager).GetLinkedObject(this); }
            set { ((IDbTask)this).Attach(value); }
        }

        #endregion
        #region Implementation of IDbTask

        #region single properties

        int IDbTask.Priority
        {
            get { return this.GetInt32Data(ColumnTitleTaskPriority); }
            set { this.DataObject[ColumnTitleTaskPriority] = value; }
        }

        DateTime IDbTask.CreateDate
        {
            get
            {
                // Delegates to the overridden CreateDate getter; the setter repeats the same
                // encoding as that override.
                return this.CreateDate;
            }
            set
            {
                this.DataObject[ColumnTitleCreateDate] = NextDbUtil.EncodeDateTime(value);
            }
        }

        DateTime IDbTask.DueDate
        {
            get
            {
                return NextDbUtil.DecodeDateTime(this.GetInt32Data(ColumnTitleDueDate));
            }
            set
            {
                this.DataObject[ColumnTitleDueDate] = NextDbUtil.EncodeDateTime(value);
            }
        }

        bool IDbTask.HasDueDate
        {
            get
            {
                // An encoded due date of 0 means the task has no due date. Setting false writes 0,
                // while setting true leaves the column unchanged, so a due date comes only from
                // assigning DueDate.
                return this.GetInt32Data(ColumnTitleDueDate) != 0;
            }
            set
            {
                if (!value) this.DataObject[ColumnTitleDueDate] = 0;
            }
        }

        bool IDbTask.Complete
        {
            get
            {
                // Unboxed directly, so the cell must hold a Boolean.
                return (Boolean)this.DataObject[ColumnTitleComplete];
            }
            set
            {
                this.DataObject[ColumnTitleComplete] = value;
            }

        }

        string IDbTask.Text
        {
            get
            {
                return (string)this.DataObject[ColumnTitleTaskText] ?? string.Empty;
            }
            set
            {
                this.DataObject[ColumnTitleTaskText] = value ?? string.Empty;
            }
        }

        bool IDbTask.SystemTask
        {
            get
            {
                return (Boolean)DataObject[ColumnTitleSystemTask];
            }
            set
            {
                DataObject[ColumnTitleSystemTask] = value;
            }
        }

        #endregion
        #region methods

        /// <summary>
        /// Records the target's ID and the LinkTableID from its table metadata, then saves
        /// immediately. The target must also implement IDbDataObjectMetaData or the cast throws,
        /// and a null target fails at dataObject.ID.
        /// </summary>
        void IDbTask.Attach(IDbDataObject dataObject)
        {
            this.DataObject[ColumnTitleLinkID] = dataObject.ID;
            this.DataObject[ColumnTitleLinkTableID] = ((IDbDataObjectMetaData)dataObject).Table.LinkTableID;

            this.Save();
        }
        #endregion
        #endregion
        #region Implementation of IComparable

        /// <summary>
        /// Orders tasks by their ToString text, in the same way as repositories; anything that is
        /// not a task, including null, raises an ArgumentException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IDbTask other = obj as IDbTask;
            if (other is object)
            {
                return this.ToString().CompareTo(other.ToString());
            }
            else
            {
                StringBuilder buf = new StringBuilder();
                buf.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
                throw new ArgumentException(buf.ToString());
            }
        }

        #endregion

        #region Private Fields

        private IDbTaskManager _manager;

        #endregion Private Fields
    }
}
