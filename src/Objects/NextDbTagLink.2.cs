using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Links one tag to a record in any table, which is found by LinkID together with LinkTableID.
    /// </summary>
    public class NextDbTagLink : NextDbRecord, IDbTagLink
    {
        #region Tag Link Metadata
        public static NextDbTagLinkMetaData MetaData = new NextDbTagLinkMetaData();
        #endregion

        #region Constructors

        public NextDbTagLink(IDataObject dataObj, IDbTagLinkManager manager) : base(dataObj)
            => _manager = manager;

        private IDbTagLinkManager _manager;
        #endregion

        #region IDbObject Implementation
        protected override IDbRecordMetaData GetMetaData() {
            return MetaData;
        }

        /// <summary>
        /// Instance of the IDbTagLinkManager that spawned this instance of
        /// TagLink.
        /// </summary>
        public override IDbDataManager DbDataManager => _manager;

        #endregion

        #region IDbEvent Implementation

        /// <summary>
        /// Record create date.
        /// </summary>
        public override DateTime CreateDate
        {
            // A direct cast, so reading a date that was never set throws instead of returning a
            // default.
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

        #region IDbTagLink

        /// <summary>
        /// Field names must match the column names in NextDbTagLinkMetaData.
        /// </summary>
        public const string ColumnTitleTagID = "TagID";
        public const string ColumnTitleLinkID = "LinkID";
        public const string ColumnTitleLinkTableID = "LinkTableID";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";

        /// <summary>
        /// Tag ID associated with this IDbTagLink.
        /// </summary>
        public int TagId { get { return GetInt32Data(ColumnTitleTagID); } set { DataObject[ColumnTitleTagID] = value; } }

        /// <summary>
        /// ID of LinkedID in DB, associated with this IDbTagLink.
        /// </summary>
        int IDbLinkObject.LinkId { get { return GetInt32Data(ColumnTitleLinkID); } set { DataObject[ColumnTitleLinkID] = value; } }

        /// <summary>
        /// ID of the data table to which this IDbTagLink is linked.
        /// </summary>
        int IDbLinkObject.TableId { get { return GetInt32Data(ColumnTitleLinkTableID); } set { DataObject[ColumnTitleLinkTableID] = value; } }

        /// <summary>
        /// Get/Set the linked data object. Use with caution and know the implications with regards to 
        /// connecting objects. If you are not sure, please attach to a new instance of the data object.
        /// </summary>
        IDbDataObject IDbLinkObject.LinkedDataObject {
            // Resolving the linked record is left to the manager that created this link.
            get {
                return _manager.GetLinkedObject(this);
            }
            set {
                // Assigning null clears both LinkID and LinkTableID to 0 instead of storing nulls.
                DataObject[ColumnTitleLinkID] = value == null ? 0 : value.ID;
                DataObject[ColumnTitleLinkTableID] = value == null ? 0 : value.Table.LinkTableID;
                // Setting the linked object saves at once, so there is no uncommitted change to
                // the link.
                Save();
            }
        }

        #endregion

    }
}
