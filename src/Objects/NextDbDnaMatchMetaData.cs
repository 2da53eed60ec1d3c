/*
 * Describes the DnaMatch table for the data layer: its name, its ten columns with their types,
 * nullability and index kinds, and ordinal constants for those columns. It also supplies an empty
 * link list, an empty trigger list and the list of columns read for the long-to-int compatibility
 * step. The table, link and trigger arrays are static, so every instance reports the same
 * definition.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbDnaMatchMetaData : IDbRecordMetaData
    {
        #region Table Metadata

        /// <summary>
        /// Each constant is the position of its column in the `DbColumn` array below; for example,
        /// `ColumnUID` = 9 is the tenth entry. Reordering the array means updating these constants
        /// too.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnDnaFactID = 1;
        public const int ColumnMatchKitID = 2;
        public const int ColumnMatchPersonName = 3;
        public const int ColumnMeiosis = 4;
        public const int ColumnCentimorgans = 5;
        public const int ColumnSharedSegments = 6;
        public const int ColumnConfidence = 7;
        public const int ColumnUserPhoto = 8;
        public const int ColumnUID = 9;

        /// <summary>
        /// Every column is declared not-null except UserPhoto, and every column uses deferred
        /// loading. ID is the primary key.
        /// </summary>
        private static readonly NextDbTable TableData = new NextDbTable("DnaMatch", "DnaMatch", new DbColumn[] {
                new DbColumn("ID", ColumnType.Int32, 0, IndexType.Primary, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("DnaFactID", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("MatchKitID", ColumnType.CharArray, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("MatchPersonName", ColumnType.CharArray, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("Meiosis", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("Centimorgans", ColumnType.Single, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("SharedSegments", ColumnType.Int32, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("Confidence", ColumnType.Single, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false },
                new DbColumn("UserPhoto", ColumnType.CharArray, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = true },
                new DbColumn("UID",  ColumnType.CharArray, 0, IndexType.NonUnique, LoadType.Deferred) { AllowDBNull = false }
            });

        public DbTable Table
        {
            get { return TableData; }
        }

        #endregion

        #region Link Metadata

        private static DbLink[] _linkData;
        DbLink[] IDbDataObjectMetaData.Link
        {
            // Created on the first read and then shared through the static field by every
            // instance.
            get { return _linkData ?? (_linkData = new DbLink[] { }); }
        }

        #endregion

        #region Trigger Metadata

        private static readonly NextDbTrigger[] TriggersData = new NextDbTrigger[] { };

        public NextDbTrigger[] Triggers
        {
            get { return TriggersData; }
        }

        #endregion

        #region Compatibility

        private Int32[] _rowDataLong2IntComns;
        /// <summary>
        /// The cache field is per instance, and `NextDbDnaMatch.GetMetaData` builds a new instance
        /// each time. The array is therefore rebuilt once for each metadata object. It names only
        /// column 0, the ID column.
        /// </summary>
        public Int32[] Compatibility_GetLongToIntColumns()
        {
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new int[] { 0 });
        }

        #endregion
    }
}
