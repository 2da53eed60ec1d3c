/*
 * Exposes one item of a dynamic filter through typed properties over the record's data object. The
 * properties cover the owning filter ID, the item's JSON and SQL text, an operation ID, include
 * references, an order number, a parent item and a table-dependency mask. Every setter reads the
 * current field first and returns without writing when the value is equal. Nullable integer
 * columns read as 0 when empty.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbDynamicFilterItem : NextDbRecord, IDbDynamicFilterItem
    {
        /// <summary>
        /// Keys into `DataObject.Fields`, matching the column names in
        /// `NextDbDynamicFilterItemMetaData`.
        /// </summary>
        public const string ColumnTitleFilterID = "FilterID";
        public const string ColumnTitleFilterJson = "FilterJson";
        public const string ColumnTitleFilterSQL = "FilterSQL";
        public const string ColumnTitleOperationID = "OperationID";
        public const string ColumnTitleIncludeID = "IncludeID";
        public const string ColumnTitleIncludeFilter = "IncludeFilter";
        public const string ColumnTitleOrderNum = "OrderNum";
        public const string ColumnTitleParentItem = "ParentItem";
        public const string ColumnTitleUID = "UID";
        public const string ColumnTitleTableDependencyMask = "TableDependencyMask";

        /// <summary>
        /// Set by the constructor and exposed as `DbDataManager`.
        /// </summary>
        private IDbDynamicFilterItemManager _manager;

        #region Construction

        public NextDbDynamicFilterItem(IDataObject dataObj, IDbDynamicFilterItemManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        #endregion

        #region NextDbObject Overrides

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        #endregion

        #region Next Additions

        public override DateTime CreateDate { get; set; }

        public override DateTime UpdateDate { get; set; }

        #endregion

        #region Field Implementation

        int IDbDynamicFilterItem.FilterID
        {
            // FilterID and OperationID read through the non-nullable `ToInt32`. The nullable
            // columns below use `ToNInt32` with a fallback to 0.
            get => IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleFilterID]);
            set
            {
                if(IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleFilterID]) == value) return;

                DataObject.Fields[ColumnTitleFilterID] = value;
            }
        }

        string IDbDynamicFilterItem.FilterItemJson
        {
            get => (string)DataObject.Fields[ColumnTitleFilterJson];
            set
            {
                if ((string)DataObject.Fields[ColumnTitleFilterJson] == value) return;

                DataObject.Fields[ColumnTitleFilterJson] = value;
            }
        }

        string IDbDynamicFilterItem.FilterItemSQL
        {
            get => (string)DataObject.Fields[ColumnTitleFilterSQL];
            set
            {
                if ((string)DataObject.Fields[ColumnTitleFilterSQL] == value) return;

                DataObject.Fields[ColumnTitleFilterSQL] = value;
            }
        }

        int IDbDynamicFilterItem.OperationID
        {
            get => IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleOperationID]);
            set
            {
                if (IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleOperationID]) == value) return;

                DataObject.Fields[ColumnTitleOperationID] = value;
            }
        }

        int IDbDynamicFilterItem.IncludeID
        {
            // A null field reads as 0, but `int? == int` is false when the field is null, so
            // setting 0 on an empty field still writes 0.
            get => IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleIncludeID]) ?? 0;
            set
            {
                if (IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleIncludeID]) == value) return;

                DataObject.Fields[ColumnTitleIncludeID] = value;
            }
        }

        int IDbDynamicFilterItem.IncludeFilter
        {
            get => IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleIncludeFilter]) ?? 0;
            set
            {
                if(IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleIncludeFilter]) == value) return;

                DataObject.Fields[ColumnTitleIncludeFilter] = value;
            }
        }

        int IDbDynamicFilterItem.OrderNum
        {
            get => IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleOrderNum]) ?? 0;
            set
            {
                if (IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleOrderNum]) == value) return;

                DataObject.Fields[ColumnTitleOrderNum] = value;
            }
        }

        int IDbDynamicFilterItem.ParentItem
        {
            get => IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleParentItem])?? 0;
            set
            {
                if(IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleParentItem]) == value) return;
 
                DataObject.Fields[ColumnTitleParentItem] = value;
            }
        }

        public TableIDMask TableIDMask
        {
            // The mask is kept as a 64-bit integer, and a null field reads as an empty mask (0).
            get => (TableIDMask)(IntegralUnboxing.ToNInt64(DataObject.Fields[ColumnTitleTableDependencyMask]) ?? 0);
            set
            {
                var convValue = (Int64)value;
                // The new mask is compared as an `Int64` with the stored value, but the enum value
                // itself is what gets written.
                if (IntegralUnboxing.ToInt64(DataObject.Fields[ColumnTitleTableDependencyMask]) == convValue) return;

                DataObject.Fields[ColumnTitleTableDependencyMask] = value;
            }
        }
        #endregion

        /// <summary>
        /// Comparer function
        /// </summary>
        /// <param name="obj">Compared object</param>
        int IComparable.CompareTo(object obj)
        {
            // Null or non-item objects fall through to the exception. Items are ordered by their
            // `ToString()` text.
            var foo = obj as IDbDynamicFilterItem;
            if (foo != null)
            {
                return ToString().CompareTo(foo.ToString());
            }

            var builder = new System.Text.StringBuilder();
            builder.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(builder.ToString());
        }

        /// <summary>
        /// Single metadata instance returned by `GetMetaData` for every item.
        /// </summary>
        public static NextDbDynamicFilterItemMetaData MetaData = new NextDbDynamicFilterItemMetaData();
    }
}
