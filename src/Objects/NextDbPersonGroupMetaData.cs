/*
 * Describes the PersonGroup table: column position constants, a static table definition, empty
 * link and trigger arrays, and the columns narrowed from long to int. The explicit interface
 * members return the static objects, so every instance hands out the same table, links and
 * triggers. Only the compatibility array is kept per instance.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbPersonGroupMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Positions follow the column order in TableData, from ID at 0 to UID at 9, so both must
        /// change together.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        /// <summary>
        /// Inside this class this constant hides the ColumnType enum. That is why TableData spells
        /// out VELBELIO.Data.DB.ColumnType in full.
        /// </summary>
        public const int ColumnType = 2;

        public const int ColumnColor = 3;

        public const int ColumnRootPersonID = 4;
        public const int ColumnSubgroupFFID = 5;
        public const int ColumnSubgroupFMID = 6;
        public const int ColumnSubgroupMFID = 7;
        public const int ColumnSubgroupMMID = 8;

        public const int ColumnUID = 9;

        /// <summary>
        /// Filled on the first call to Compatibility_GetLongToIntColumns and kept for this
        /// instance.
        /// </summary>
        private int[] _rowDataLong2IntComns;

        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return LinkData; }
        }

        /// <summary>
        /// Returns the static Triggers field declared at the end of the class, an empty array
        /// created once.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers; }
        }

        #region Table

        /// <summary>
        /// ID is unique and non-null, Name and UID must not be null, and SubgroupFFID alone among
        /// the subgroup columns is declared with a unique index. Type is stored as an Int column,
        /// which NextDbPersonGroup casts to DynamicFilterType.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("PersonGroup", "PersonGroups",
            new[]
            {
                new DbColumn("ID", VELBELIO.Data.DB.ColumnType.Int, 0, IndexType.Unique) {AllowDBNull = false},
                new DbColumn("Name", VELBELIO.Data.DB.ColumnType.String) {AllowDBNull = false},
                new DbColumn("Type", VELBELIO.Data.DB.ColumnType.Int),

                new DbColumn("Color", VELBELIO.Data.DB.ColumnType.Int),

                new DbColumn("RootPersonID", VELBELIO.Data.DB.ColumnType.Int),
                new DbColumn("SubgroupFFID", VELBELIO.Data.DB.ColumnType.Int) { IndexType = IndexType.Unique},
                new DbColumn("SubgroupFMID", VELBELIO.Data.DB.ColumnType.Int),
                new DbColumn("SubgroupMFID", VELBELIO.Data.DB.ColumnType.Int),
                new DbColumn("SubgroupMMID", VELBELIO.Data.DB.ColumnType.Int),

                new DbColumn("UID", VELBELIO.Data.DB.ColumnType.String) { AllowDBNull = false }
            });

        public static DbTable Table
        {
            get { return TableData; }
        }

        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        #endregion Table

        #region Link

        /// <summary>
        /// Empty: this table declares no links.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[0];

        #endregion Link

        #region Compatibility

        /// <summary>
        /// Built on the first call and returned unchanged afterwards; it lists only ColumnId (0).
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new[]
                {
                    ColumnId
                };
            }
            return _rowDataLong2IntComns;
        }

        #endregion Compatibility

        #region Triggers

        // ReSharper disable once InconsistentNaming
        private static NextDbTrigger[] Triggers = new NextDbTrigger[0];
        #endregion Triggers
    }
}
