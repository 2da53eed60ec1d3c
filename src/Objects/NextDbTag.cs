/*
 * Wraps a tag row holding a name, a system flag, a colour, an emphasis flag and a table id.
 * Create, update and sync-version handling come from NextDbUpdateCreateSyncRecord. The tag manager
 * from the constructor is returned as the data manager, and the static MetaData describes the
 * table for every tag.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbTag : NextDbUpdateCreateSyncRecord, IDbTag
    {
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleIsSystem = "IsSystem";
        public const string ColumnTitleColor = "Color";
        public const string ColumnTitleEmphasize = "Emphasize";
        public const string ColumnTitleTableId = "TableID";
        private IDbTagManager _manager;

        public NextDbTag(IDataObject dataObj, IDbTagManager manager)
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

        #region IDbTag implementation
        /// <summary>
        /// Name, IsSystem and Emphasize go through column indexes, while Color and TableId go
        /// through column titles.
        /// </summary>
        string IDbTag.Name
        {
            get { return GetData<string>(NextDbTagMetaData.ColumnName); }
            set { SetData(NextDbTagMetaData.ColumnName, value);}
        }

        bool IDbTag.IsSystem
        {
            get { return GetData<bool>(NextDbTagMetaData.ColumnIsSystem); }
            set { SetData(NextDbTagMetaData.ColumnIsSystem, value);}
        }

        int? IDbTag.Color
        {
            // The getter is nullable, and the setter stores the int? as it is, so assigning null
            // writes a null Color to the row; TableId below behaves the same.
            get { return GetNInt32Data(ColumnTitleColor); }
            set { DataObject[ColumnTitleColor] = value; }
        }

        bool IDbTag.Emphasize
        {
            get { return GetData<bool>(NextDbTagMetaData.ColumnEmphasize); }
            set { SetData(NextDbTagMetaData.ColumnEmphasize, value); }
        }

        int? IDbTag.TableId
        {
            get { return GetNInt32Data(ColumnTitleTableId); }
            set { DataObject[ColumnTitleTableId] = value; }
        }
        #endregion

        /// <summary>
        /// Shared by every tag and returned from GetMetaData; its position constants drive the
        /// index-based accessors above.
        /// </summary>
        public static NextDbTagMetaData MetaData = new NextDbTagMetaData();
    }
}
