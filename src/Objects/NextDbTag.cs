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
        /// Name, IsSystem and Emphasize go through Columns indexes, while Color and TableId go
        /// through column titles. The Columns positions must match NextDbTagMetaData.
        /// </summary>
        string IDbTag.Name
        {
            get { return GetData<string>(Columns.Name); }
            set { SetData(Columns.Name, value);}
        }

        bool IDbTag.IsSystem
        {
            get { return GetData<bool>(Columns.IsSystem); }
            set { SetData(Columns.IsSystem, value);}
        }

        int? IDbTag.Color
        {
            // Color and TableId are nullable, so a tag may have neither a colour nor a table.
            get { return GetNInt32Data(ColumnTitleColor); }
            set { DataObject[ColumnTitleColor] = value; }
        }

        bool IDbTag.Emphasize
        {
            get { return GetData<bool>(Columns.Emphasize); }
            set { SetData(Columns.Emphasize, value); }
        }

        int? IDbTag.TableId
        {
            get { return GetNInt32Data(ColumnTitleTableId); }
            set { DataObject[ColumnTitleTableId] = value; }
        }
        #endregion

        public static NextDbTagMetaData MetaData = new NextDbTagMetaData();
    }
}
