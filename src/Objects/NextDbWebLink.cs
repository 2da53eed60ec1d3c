/*
 * Wraps one web-link row, exposing its title, URL and the data object it is attached to. Title and
 * Url are read and written by column index and passed through unchanged, null included. Assigning
 * LinkedDataObject goes through Attach, which stores the target's ID and table link ID and saves
 * immediately. The linked-object getter is answered by the manager from this record.
 */
using System;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Admin;
using Shared = TaldaTor.Shared;
using Logger = VELBELIO.Shared.Diagnostics.Logging.ClassLogger;
using Optr = TaldaTor.Shared.Optr;
using VELBELIO.Data.NextDB.Managers;
using TaldaTor.Common.Interfaces;

namespace VELBELIO.Data.NextDB.Objects
{
	/// <summary>
	/// Summary description for DbWebLink
	/// </summary>
	public sealed class NextDbWebLink : NextDbUpdateCreateSyncRecord, IDbWebLink, System.IComparable
	{
		#region Public Constants

		public const string ColumnTitleLinkID = "LinkID";
		public const string ColumnTitleLinkTableID = "LinkTableID";
		public const string ColumnTitleTitle = "Title";
		public const string ColumnTitleUrl = "Url";
		#endregion // Public Constants

		#region Public Instance Constructors
		/// <summary>
		/// The manager is kept for DbDataManager and for resolving the linked object.
		/// </summary>
		public NextDbWebLink(VELBELIO.Data.DF.DataObjects.IDataObject dataObj, IDbWebLinkManager manager)
			: base(dataObj)
		{
			_manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

		#endregion // Public Instance Constructors

		#region Private Instance Fields

		IDbWebLinkManager _manager;

		#endregion // Private Instance Fields

        #region IDbWebLink member

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        string IDbWebLink.Title
        {
            get
            {
                // Read by column index 3, with no conversion of null to an empty string.
                return GetData<String>(3);
            }
            set
            {
                SetData(3, value);
            }
        }

        string IDbWebLink.Url
        {
            get
            {
                // Read by column index 4, with no conversion of null.
                return GetData<String>(4);
            }
            set
            {
                SetData(4, value);
            }
        }

        // LinkID
        int IDbLinkObject.LinkId
        {
            get { return GetInt32Data(ColumnTitleLinkID); }
            set { DataObject.Fields[ColumnTitleLinkID] = value; }
        }

        // TableID
        int IDbLinkObject.TableId
        {
            get { return GetInt32Data(ColumnTitleLinkTableID); }
            set { DataObject.Fields[ColumnTitleLinkTableID] = value; }
        }

        // LinkedDataObject
        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            // The manager resolves the target from this record.
            get { return _manager.GetLinkedObject(this); }
            set
            {
                ((IDbWebLink)this).Attach(value);
            }
        }

        /// <summary>
        /// Writes the target's ID to column index 1 and its table's LinkTableID to index 2, then
        /// saves. The target must be non-null and must implement IDbDataObjectMetaData, since both
        /// are dereferenced before Save.
        /// </summary>
        void IDbWebLink.Attach(IDbDataObject dataObject)
        {
            SetData(1, dataObject.ID);
            SetData(2, ((IDbDataObjectMetaData)dataObject).Table.LinkTableID);
            Save();         
        }

        #endregion

        #region IComparable member

        /// <summary>
        /// Orders web links by their ToString text. Null, or any object that is not an IDbWebLink,
        /// raises ArgumentException.
        /// </summary>
        int System.IComparable.CompareTo(object obj)
        {
            IDbWebLink s = obj as IDbWebLink;
            if (s != null)
            {
                return this.ToString().CompareTo(s.ToString());
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
                throw new ArgumentException(sb.ToString());
            }
        }

        #endregion IComparable member
        /// <summary>
        /// One instance is shared by every web link and returned from GetMetaData.
        /// </summary>
        public static NextDbWebLinkMetaData MetaData = new NextDbWebLinkMetaData();
	}
}
