/*
 * Describes the DynamicFilters table: its name, eight columns with types, sizes, index kinds and
 * nullability, and ordinal constants for the first seven. The table is reachable both statically
 * and through the interface. Links and triggers are empty static arrays, and the long-to-int
 * compatibility list names only the ID column.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbDynamicFilterMetaData : IDbRecordMetaData
    {
        #region Table Metadata

        /// <summary>
        /// Positions in the `DbColumn` array below. ResultSetIsReady, at position 7, has no
        /// constant.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnFilterName = 1;
        public const int ColumnFilterType = 2;
        public const int ColumnRootPersonID = 3;
        public const int ColumnColors = 4;
        public const int ColumnIsFrozen = 5;
        public const int ColumnUID = 6;

        /// <summary>
        /// Name allows 10000 characters. IsFrozen is an `Int32` column with `IndexType.Primary`,
        /// while ResultSetIsReady is a not-null `Bool` column.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("DynamicFilters", "DynamicFilters", new DbColumn[] {
               new DbColumn("ID", ColumnType.Int32, 0, IndexType.Primary, LoadType.Deferred) { AllowDBNull = false },
               new DbColumn("Name", ColumnType.CharArray, 10000, IndexType.NonUnique, LoadType.Deferred),
               new DbColumn("Type", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
               new DbColumn("RootPersonID", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred),
               new DbColumn("Colors", ColumnType.CharArray, 0, IndexType.NonUnique, LoadType.Deferred),
               new DbColumn("IsFrozen", ColumnType.Int32, 0, IndexType.Primary, LoadType.Deferred),
               new DbColumn("UID", ColumnType.CharArray, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
               new DbColumn("ResultSetIsReady", ColumnType.Bool, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
        });

        public static DbTable Table
        {
            get { return TableData; }
        }

        /// <summary>
        /// Returns the same static table as the public `Table` property.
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

        private static NextDbTrigger[] Triggers = new NextDbTrigger[] { };
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers; }
        }
        #endregion

        #region Compatibility

        private int[] _rowDataLong2IntComns;
        /// <summary>
        /// The cache is per instance, and `NextDbDynamicFilter.MetaData` is a single static object,
        /// so the array is in practice built once. Column 0 is the ID column.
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
