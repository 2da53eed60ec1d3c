/*
 * Wraps one HistoryList row and maps the IDbHistoryList members onto named fields of the
 * underlying data object. The record's CreateDate is the HistoryDate column, and the interface's
 * HistoryDate is read back through CreateDate; UpdateDate has its own column. The string members
 * never hand out or store null, and records compare by their ToString text. The table layout,
 * links and triggers come from the shared static NextDbHistoryListMetaData that GetMetaData
 * returns.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    [Serializable()]
    public class NextDbHistoryList : NextDbRecord, IDbHistoryList
    {
        // Table Columns
        public const int ColumnId = 0;
        /// <summary>
        /// These positions repeat the ones in NextDbHistoryListMetaData. That class's
        /// Compatibility_GetLongToIntColumns takes ColumnId and ColumnObjectID from here.
        /// </summary>
        public const int ColumnObjectID = 1;
        public const int ColumnActionTitle = 2;
        public const int ColumnActionDescription = 3;
        public const int ColumnHistoryDate = 4;
        public const int ColumnObjectType = 5;
        public const int ColumnUpdateDate = 6;
        public const int ColumnUID = 7;
        
        // Column titles
        public const string ColumnTitleObjectID = "ObjectID";
        public const string ColumnTitleActionTitle = "ActionTitle";
        public const string ColumnTitleActionDescription = "ActionDescription";
        public const string ColumnTitleHistoryDate = "HistoryDate";
        public const string ColumnTitleObjectType = "ObjectType";
        public const string ColumnTitleUpdateDate = "UpdateDate";
        public const string ColumnTitleUID = "UID";

        // Meta Data
        public static NextDbHistoryListMetaData MetaData = new NextDbHistoryListMetaData();

        private IDbHistoryListManager _manager = null;

        public NextDbHistoryList(IDataObject dataObj, IDbHistoryListManager manager) : base(dataObj)
        {
            _manager = manager;
        }

        #region IDbRecord Members

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        public override DateTime CreateDate
        {
            // CreateDate and the read-only interface member HistoryDate share the HistoryDate
            // column, so setting CreateDate is the way to change the history date.
            get { return (DateTime)DataObject.Fields[ColumnTitleHistoryDate]; }
            set { DataObject.Fields[ColumnTitleHistoryDate] = value; }
        }

        public override DateTime UpdateDate
        {
            get { return (DateTime)DataObject.Fields[ColumnTitleUpdateDate]; }
            set { DataObject.Fields[ColumnTitleUpdateDate] = value; }
        }

        #endregion

        #region IDbHistoryList Members

        DateTime IDbHistoryList.HistoryDate
        {
            get { return CreateDate; }
        }

        string IDbHistoryList.ActionTitle
        {
            // Null becomes an empty string on both read and write, so a cleared title is stored as
            // "" rather than as a database null.
            get { return (string)DataObject.Fields[ColumnTitleActionTitle] ?? String.Empty; }
            set { DataObject.Fields[ColumnTitleActionTitle] = value ?? String.Empty; }
        }

        string IDbHistoryList.ActionDescription
        {
            get { return (string)DataObject.Fields[ColumnTitleActionDescription] ?? String.Empty; }
            set { DataObject.Fields[ColumnTitleActionDescription] = value ?? String.Empty; }
        }

        int IDbHistoryList.ChangedObjectID
        {
            // Read through the base helper GetInt32Data instead of a direct cast, unlike the date
            // and string members.
            get { return GetInt32Data(ColumnTitleObjectID); }
            set { DataObject.Fields[ColumnTitleObjectID] = value; }
        }

        int IDbHistoryList.ChangedObjectType
        {
            get { return GetInt32Data(ColumnTitleObjectType); }
            set { DataObject.Fields[ColumnTitleObjectType] = value; }
        }

        #endregion

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            if (obj is IDbHistoryList)
            {
                // Ordering uses a culture-sensitive comparison of the two ToString results, not
                // ids or dates.
                return this.ToString().CompareTo(obj.ToString());
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
            // Any other argument, including null (which fails the is test), raises an
            // ArgumentException that names this type.
            throw new ArgumentException(sb.ToString());
        }

        #endregion
    }
}
