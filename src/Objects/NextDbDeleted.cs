/*
 * Wraps one row of the Deleted table as a record that also serves as an IDbLinkObject. The item id
 * and table id are read from the wrapped data object. CreateDate and UpdateDate both map to the
 * single DeleteDate field. The link side is read-only: its setters throw NotSupportedException and
 * no linked object is returned.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    [Serializable()]
    public sealed class NextDbDeleted : NextDbRecord, IDbLinkObject
    {
        public const int ColumnItemId = 0;
        public const int ColumnTableId = 1;
        public const int ColumnDeleteDate = 2;

        public const string ColumnTitleItemId = "ItemID";
        public const string ColumnTitleTableId = "TableID";
        public const string ColumnTitleDeleteDate = "DeleteDate";
        public const string ColumnTitleSyncVersion = "SyncVersion";

        // Meta Data
        public static NextDbDeletedMetaData MetaData = new NextDbDeletedMetaData();

        /// <summary>
        /// Manager passed to the constructor and returned unchanged as DbDataManager.
        /// </summary>
        private IDbDeletedManager _manager;

        public NextDbDeleted(IDataObject dataObj, IDbDeletedManager manager) : base(dataObj)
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
            get { return (DateTime) DataObject.Fields[ColumnTitleDeleteDate]; }
            // Assignments are discarded, and the create date is the stored DeleteDate. Setting
            // UpdateDate therefore also changes what CreateDate returns.
            set {}
        }

        public override DateTime UpdateDate
        {
            get { return (DateTime)DataObject.Fields[ColumnTitleDeleteDate]; }
            set { DataObject.Fields[ColumnTitleDeleteDate] = value; }
        }

        #endregion

        #region IDbLink Members

        public int LinkId
        {
            get { return (int) DataObject.Fields[ColumnTitleItemId]; }
            // LinkId comes from the ItemID column, and the unboxing cast fails if that field does
            // not hold a boxed int.
            set { throw new NotSupportedException(); } // This shouldn't be set since it is confusing other implementations.
        }

        public int TableId
        {
            get { return (int) DataObject.Fields[ColumnTitleTableId]; }
            set { throw new NotSupportedException(); } // This shouldn't be set since it is confusing other implementations.
        }

        public IDbDataObject LinkedDataObject
        {
            // No object is loaded here, so callers get null and have to resolve the item through
            // LinkId and TableId.
            get { return null; }
            set { throw new NotSupportedException(); } // This shouldn't be set since it is confusing other implementations.
        }

        #endregion
    }
}
