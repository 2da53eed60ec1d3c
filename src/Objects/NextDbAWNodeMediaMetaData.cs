/*
 * Describes the layout of the AWNodeMedia table for the record layer. The integer constants are
 * positions in the static column array, so the two must stay in the same order. The metadata
 * declares no links and no triggers. It also hands out a per-instance compatibility column array
 * that is created on the first call.
 */
#region

using System;
using VELBELIO.Data.DB;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbAWNodeMediaMetaData : IDbRecordMetaData
    {
        #region Columns

        /// <summary>
        /// Each constant indexes into TableData's column array, so ColumnFileName = 2 selects the
        /// third DbColumn. Moving a column without renumbering the constants makes callers read the
        /// wrong column.
        /// </summary>
        public const int ColumnID = 0;
        public const int ColumnNodeID = 1;
        public const int ColumnFileName = 2;
        public const int ColumnCreateDate = 3;
        public const int ColumnUpdateDate = 4;

        #endregion

        #region Table Data

        static readonly NextDbTable TableData = new NextDbTable("AWNodeMedia", "AWNodeMedia", new[]
        {
            new DbColumn("ID", ColumnType.Int32, 0, IndexType.ForeignKey) { AllowDBNull = false },
            new DbColumn("NodeID", ColumnType.Int32, 0, IndexType.ForeignKey) { AllowDBNull = false },
            new DbColumn("FileName", ColumnType.String, 0, IndexType.None) { AllowDBNull = false },
            new DbColumn("CreateDate", ColumnType.DateTime),
            new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.ForeignKey),


        });
        #endregion

        #region Links

        /// <summary>
        /// This table declares no outgoing links, so Link always yields an empty array.
        /// </summary>
        static DbLink[] LinkData = new DbLink[0];

        #endregion

        #region Properties

        public DbTable Table => TableData;

        public DbLink[] Link => LinkData;

        #endregion

        #region Fields
        private int[] _rowDataLong2IntComns;
        #endregion

        #region Construction / Destruction

        public int[] Compatibility_GetLongToIntColumns()
        {
            // The array is built on the first call and then reused. new int[1] is zero-filled, so
            // its single entry is 0, the same index as ColumnID.
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new int[1]);
        }

        #endregion

        public NextDbTrigger[] Triggers { get; } = new NextDbTrigger[0];
    }
}
