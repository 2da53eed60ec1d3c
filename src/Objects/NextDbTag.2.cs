/*
 * Exposes a tag row as an IDbTag over its IDataObject. It keeps the IDbTagManager that created it
 * for DbDataManager and returns the shared static NextDbTagMetaData from GetMetaData. Name,
 * IsSystem and Emphasize go through NextDbTagMetaData index constants, while Color, TableId and
 * the dates use the column-title constants with the DataObject indexer.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbTag : NextDbRecord, IDbTag
    {
        #region Tag Metadata

        /// <summary>
        /// These titles match the DbColumn names in NextDbTagMetaData's table and are used with the
        /// DataObject indexer.
        /// </summary>
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleIsSystem = "IsSystem";
        public const string ColumnTitleColor = "Color";
        public const string ColumnTitleEmphasize = "Emphasize";
        public const string ColumnTitleTableId = "TableID";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";

        public static NextDbTagMetaData MetaData = new NextDbTagMetaData();
        #endregion

        #region Constructors

        public NextDbTag(IDataObject dataObj, IDbTagManager manager) : base(dataObj)
            => _manager = manager;

        private IDbTagManager _manager;
        #endregion

        #region IDbObject Implementation
        protected override IDbRecordMetaData GetMetaData() {
            return MetaData;
        }

        /// <summary>
        /// Instance of the IDbTagManager that spawned this instance of
        /// Tag.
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

        #region IDbTag Members
        /// <summary>
        /// Index 1 (ColumnName) is the Name column. The getter returns whatever GetData yields,
        /// with no null-to-empty substitution.
        /// </summary>
        string IDbTag.Name { get { return GetData<string>(NextDbTagMetaData.ColumnName); } set { SetData(NextDbTagMetaData.ColumnName, value); } }

        bool IDbTag.IsSystem { get { return GetData<bool>(NextDbTagMetaData.ColumnIsSystem); } set { SetData(NextDbTagMetaData.ColumnIsSystem, value); } }

        /// <summary>
        /// Color and TableId are stored as Int64 but come back as nullable int through
        /// GetNInt32Data. An assigned null is written into the data object as is.
        /// </summary>
        int? IDbTag.Color { get { return GetNInt32Data(ColumnTitleColor); } set { DataObject[ColumnTitleColor] = value; } }

        bool IDbTag.Emphasize { get { return GetData<bool>(NextDbTagMetaData.ColumnEmphasize); } set { SetData(NextDbTagMetaData.ColumnEmphasize, value); } }

        int? IDbTag.TableId { get { return GetNInt32Data(ColumnTitleTableId); } set { DataObject[ColumnTitleTableId] = value; } }
        #endregion

    }
}
