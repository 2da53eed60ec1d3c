/*
 * Defines the person-group record and its metadata for the NextDB layer. NextDbPersonGroup wraps
 * an IDataObject, keeps the IDbPersonGroupManager that created it, and returns the shared static
 * NextDbPersonGroupMetaData from GetMetaData. The metadata describes the PersonGroup table, stored
 * as PersonGroups, with nine Int64 and string columns, no links and no triggers.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbPersonGroup : NextDbRecord, IDbPersonGroup
    {
        public static NextDbPersonGroupMetaData MetaData = new NextDbPersonGroupMetaData();
        /// <summary>
        /// The data object goes to the NextDbRecord base; the manager is kept only to be returned
        /// by DbDataManager.
        /// </summary>
        public NextDbPersonGroup(IDataObject dataObj, IDbPersonGroupManager manager) : base(dataObj) {
            _manager = manager;
        }

        private IDbPersonGroupManager _manager;
        public override IDbDataManager DbDataManager => _manager;

        protected override IDbRecordMetaData GetMetaData() {
            return MetaData;
        }

        #region IDbEvent

        /// <summary>
        /// Record create date.
        /// </summary>
        public override DateTime CreateDate { get; set; }

        /// <summary>
        /// Record modify/update date.
        /// </summary>
        public override DateTime UpdateDate { get; set; }

        #endregion


    }

    public class NextDbPersonGroupMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is the column's position in TableData. Some names differ from the column
        /// names: ColumnWithType is the Type column, and ColumnSubgroup1ID to ColumnSubgroup4ID are
        /// SubgroupFFID, SubgroupFMID, SubgroupMFID and SubgroupMMID, in that order.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnWithType = 2;
        public const int ColumnColor = 3;
        public const int ColumnRootPersonID = 4;
        public const int ColumnSubgroup1ID = 5;
        public const int ColumnSubgroup2ID = 6;
        public const int ColumnSubgroup3ID = 7;
        public const int ColumnSubgroup4ID = 8;

        /// <summary>
        /// Only ID and Name forbid DB nulls, and SubgroupFFID is the only indexed column besides
        /// the primary key. The table has no CreateDate or UpdateDate column; the record's date
        /// properties are plain auto-properties held in the object.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("PersonGroup",
            "PersonGroups", new[] {
                    new DbColumn("ID", ColumnType.Int64, 0, IndexType.Primary) { AllowDBNull = false},
                    new DbColumn("Name", ColumnType.String) { AllowDBNull = false},
                    new DbColumn("Type", ColumnType.Int64),
                    new DbColumn("Color", ColumnType.Int64),
                    new DbColumn("RootPersonID", ColumnType.Int64),
                    new DbColumn("SubgroupFFID", ColumnType.Int64, 0, IndexType.NonUnique),
                    new DbColumn("SubgroupFMID", ColumnType.Int64),
                    new DbColumn("SubgroupMFID", ColumnType.Int64),
                    new DbColumn("SubgroupMMID", ColumnType.Int64),
                }
            );

        private static DbLink[] LinkData = new DbLink[] { };

        DbLink[] IDbDataObjectMetaData.Link => LinkData;

        private static NextDbTrigger[] Triggers = new NextDbTrigger[] { };

        NextDbTrigger[] IDbRecordMetaData.Triggers { get { return Triggers; } }

        /// <summary>
        /// DB Data Table Definition (flat).
        /// </summary>
        public static DbTable Table => TableData;

        DbTable IDbDataObjectMetaData.Table => TableData;


        int[] _rowDataLong2IntComns;

        /// <summary>
        /// Conversion compatibility function for NextDB long type to VELBELIO2014 int type 
        /// </summary>
        /// <returns></returns>
        public int[] Compatibility_GetLongToIntColumns()
        {
            // The array is cached per instance after the first call. Its single entry, 0, is
            // ColumnId, so only the ID column is listed for long-to-int conversion.
            if(_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] { 0
                };
            }
            return _rowDataLong2IntComns;
        }
    }
}
