/*
 * Wraps a web-link row as an IDbWebLink that ties a title and URL to another data object through a
 * link ID and a link table ID. Title and Url go through NextDbWebLinkMetaData index constants,
 * while LinkId, TableId and the dates use column titles. The linked object is fetched from the
 * owning IDbWebLinkManager on each read. Assigning a linked object calls Attach, which writes both
 * link columns and saves immediately.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using System;
using System.Web;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbWebLink : NextDbRecord, IDbWebLink
    {
        /// <summary>
        /// These are the column titles read and written through the DataObject indexer.
        /// </summary>
        public const string ColumnTitleLinkID = "LinkID";
        public const string ColumnTitleLinkTableID = "LinkTableID";
        public const string ColumnTitleTitle = "Title";
        public const string ColumnTitleUrl = "Url";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";

        #region Constructors
        /// <summary>
        /// Internal constructor for Instance belonging.
        /// </summary>
        /// <param name="dataObj"></param>
        /// <param name="manager"></param>
        public NextDbWebLink(IDataObject dataObj, IDbWebLinkManager manager) : base(dataObj)
            => _manager = manager;

        private IDbWebLinkManager _manager;
        public static NextDbWebLinkMetaData MetaData = new NextDbWebLinkMetaData();
        #endregion

        #region IDbObject Implementation

        protected override IDbRecordMetaData GetMetaData() {
            return MetaData;
        }

        /// <summary>
        /// Instance of the IDbWebLinkManager that spawned this instance of
        /// WebLink.
        /// </summary>
        public override IDbDataManager DbDataManager => _manager;

        #endregion

        #region IDbEvent Implementation

        /// <summary>
        /// Record create date.
        /// </summary>
        public override DateTime CreateDate
        {
            get { return (DateTime)DataObject[ColumnTitleCreateDate]; }
            set { DataObject[ColumnTitleCreateDate] = value; }
        }

        /// <summary>
        /// Record modify/update date.
        /// </summary>
        public override DateTime UpdateDate
        {
            get { return (DateTime)DataObject[ColumnTitleUpdateDate]; }
            set { DataObject[ColumnTitleUpdateDate] = value; }
        }

        #endregion

        #region IDbWebLinkable

        #region IDbWebLink Members

        string IDbWebLink.Title
        {
            get { return GetData<string>(NextDbWebLinkMetaData.ColumnTitle) ; }
            set { SetData(NextDbWebLinkMetaData.ColumnTitle, value); }
        }

        string IDbWebLink.Url
        {
            get { return GetData<string>(NextDbWebLinkMetaData.ColumnUrl); }
            set { SetData(NextDbWebLinkMetaData.ColumnUrl, value); }
        }

        int  IDbLinkObject.LinkId
        {
            get { return GetInt32Data(ColumnTitleLinkID); }
            set { DataObject[ColumnTitleLinkID] = value; }
        }

        int IDbLinkObject.TableId
        {
            get { return GetInt32Data(ColumnTitleLinkTableID); }
            set { DataObject[ColumnTitleLinkTableID] = value; }
        }

        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            // Each read asks the manager, so the linked object is not cached on this record.
            get { return _manager.GetLinkedObject(this); }
            set { ((IDbWebLink)this).Attach(value); }
        }

        /// <summary>
        /// Copies the target's ID and its table's LinkTableID into the link columns, then calls
        /// Save, so attaching persists the record at once rather than waiting for the caller to
        /// save.
        /// </summary>
        void IDbWebLink.Attach(IDbDataObject dataObject)
        {
            SetData(NextDbWebLinkMetaData.ColumnLinkID, dataObject.ID);
            SetData(NextDbWebLinkMetaData.ColumnLinkTableID, dataObject.Table.LinkTableID);
            Save();
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders web links by their ToString text. Null, or any object that is not an IDbWebLink,
        /// raises an ArgumentException naming this type.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IDbWebLink other = obj as IDbWebLink;
            if(other != null)
                return ToString().CompareTo(other.ToString());

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(sb.ToString());
        }

        #endregion
        #endregion
    }
}
