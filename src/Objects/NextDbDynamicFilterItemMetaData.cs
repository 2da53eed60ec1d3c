/*
 * Describes the DynamicFilterItem table: its name, eleven columns with types, sizes, index kinds
 * and nullability, and ordinal constants for the first ten of them. It exposes the table through a
 * static property and through the interface, with an empty link list and trigger list. The table,
 * link and trigger arrays are static and shared by every instance.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbDynamicFilterItemMetaData : IDbRecordMetaData
    {
        #region Table Metadata

        /// <summary>
        /// Positions in the `DbColumn` array below. TableDependencyMask, at position 10, has no
        /// constant here.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnFilterId = 1;
        public const int ColumnFilterJson = 2;
        public const int ColumnFilterSQL = 3;
        public const int ColumnOperationID = 4;
        public const int ColumnIncludeID = 5;
        public const int ColumnIncludeFilter = 6;
        public const int ColumnOrderNum = 7;
        public const int ColumnParentItem = 8;
        public const int ColumnUID = 9;

        /// <summary>
        /// ID, FilterID and OrderNum are all declared with `IndexType.Primary`. The JSON and SQL
        /// text columns are sized 10000, and TableDependencyMask is a `Long` column.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("DynamicFilterItem", "DynamicFilterItem", new DbColumn[] {
               new DbColumn("ID", ColumnType.Int32, 0, IndexType.Primary, LoadType.Deferred) { AllowDBNull = false },
               new DbColumn("FilterID", ColumnType.Int32, 0, IndexType.Primary, LoadType.Deferred) { AllowDBNull = false } ,
               new DbColumn("FilterJson", ColumnType.CharArray, 10000, IndexType.NonUnique, LoadType.Deferred),
               new DbColumn("FilterSQL", ColumnType.CharArray, 10000, IndexType.NonUnique, LoadType.Deferred),
               new DbColumn("OperationID", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
               new DbColumn("IncludeID", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred),
               new DbColumn("IncludeFilter", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred) ,
               new DbColumn("OrderNum", ColumnType.Int32, 0, IndexType.Primary, LoadType.Deferred),
               new DbColumn("ParentItem", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred),
               new DbColumn("UID", ColumnType.CharArray, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
               new DbColumn("TableDependencyMask", ColumnType.Long, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false }
        });

        public static DbTable Table
        {
            get { return TableData; }
        }

        /// <summary>
        /// The static `Table` and this interface member return the same shared object.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        #endregion

        #region Link Metadata

        private static DbLink[] LinkData = new DbLink[] { };

        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return LinkData; }
        }

        #endregion

        #region Trigger Metadata

        /// <summary>
        /// The private static field and the explicit interface property share the name `Triggers`
        /// without clashing, because the property is reachable only through `IDbRecordMetaData`.
        /// </summary>
        private static NextDbTrigger[] Triggers = new NextDbTrigger[] { };
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers; }
        }
        #endregion

        #region Compatibility

        private int[] _rowDataLong2IntComns;
        /// <summary>
        /// Built on the first call and cached on this instance; because `NextDbDynamicFilterItem`
        /// holds a single static metadata object, that happens once in practice. It lists only
        /// column 0, the ID column.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] { 0 };
            }
            return _rowDataLong2IntComns;
        }

        #endregion
    }
}
