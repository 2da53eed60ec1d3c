/*
 * Wraps a row linking a tag to a record in another table, holding the tag id, the linked record's
 * id and that record's link-table id. The linked record is resolved through the tag-link manager.
 * Assigning a record writes both link columns and saves the row at once.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbTagLink : NextDbUpdateCreateSyncRecord, IDbTagLink
    {
        public const string ColumnTitleTagID = "TagID";
        public const string ColumnTitleLinkID = "LinkID";
        public const string ColumnTitleLinkTableID = "LinkTableID";
        private IDbTagLinkManager _manager;

        public NextDbTagLink(IDataObject dataObj, IDbTagLinkManager manager)
            : base(dataObj)
        {
            _manager = manager;

        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        #region IDbSkrunDataObject implementation
        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }
        #endregion

        #region IDbTagLink implementation
        public int TagId
        {
            get { return GetInt32Data(ColumnTitleTagID); }
            set { DataObject[ColumnTitleTagID] = value; }
        }

        int IDbLinkObject.LinkId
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
            // Resolved by the manager on every read; nothing is cached here.
            get { return _manager.GetLinkedObject(this); }
            set {   
                // A null value clears the link by writing 0 to both columns. Otherwise the
                // record's ID and its table's LinkTableID are stored. Save then runs straight
                // away, unlike the plain column setters above.
                DataObject[ColumnTitleLinkID] = (value == null) ? 0 : value.ID;
                DataObject[ColumnTitleLinkTableID] = value == null ? 0 : value.Table.LinkTableID;
                Save();
            }
        }
        #endregion

        public static NextDbTagLinkMetaData MetaData = new NextDbTagLinkMetaData();
    }
}
