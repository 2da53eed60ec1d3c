/*
 * Describes the layout of the AWNode table: column index constants, the matching static column
 * definitions, and an empty trigger list. It also declares two links that are built on first use:
 * one back to AWNode through the ParentID column, and one to AWNodeMedia through that table's
 * NodeID column. The static Link property and the explicit interface member return the same lazily
 * created array, so callers reaching it either way share one instance.
 */
#region

using System;
using VELBELIO.Data.DB;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbAWNodeMetaData : IDbRecordMetaData
    {
        #region Columns

        /// <summary>
        /// Positions in TableData's column array; ColumnPayload = 5 selects the sixth DbColumn.
        /// These must stay aligned with the array order below.
        /// </summary>
        public const int ColumnID = 0;
        public const int ColumnParentID = 1;
        public const int ColumnMediaFileID = 2;
        public const int ColumnObjectType = 3;
        public const int ColumnActiveChildren = 4;
        public const int ColumnPayload = 5;
        public const int ColumnCreateDate = 6;
        public const int ColumnUpdateDate = 7;

        #endregion

        #region Table Data

        static readonly NextDbTable TableData = new NextDbTable("AWNode", "AWNode", new[]
        {
            new DbColumn("ID", ColumnType.Int32, 0, IndexType.ForeignKey) { AllowDBNull = false },
            new DbColumn("ParentID", ColumnType.Int32, 0, IndexType.ForeignKey) { AllowDBNull = true },
            new DbColumn("MediaFileID", ColumnType.Int32, 0, IndexType.ForeignKey) { AllowDBNull = false },
            new DbColumn("ObjectType", ColumnType.String, 0, IndexType.None) { AllowDBNull = false },
            new DbColumn("ActiveChildren", ColumnType.Int32, 0, IndexType.None) { AllowDBNull = false },
            new DbColumn("Payload", ColumnType.String, 0, IndexType.None) { AllowDBNull = true },
            new DbColumn("CreateDate", ColumnType.DateTime),
            new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.ForeignKey),
        });

        #endregion

        #region Links

        /// <summary>
        /// Stays null until Link is first read; after that it holds the array built in the getter.
        /// </summary>
        static DbLink[] LinkData;
        public static DbLink[] Link
        {
            get
            {
                if (LinkData == null)
                {

                    // The array is built once on first access. The first entry pairs the AWNode
                    // table with this table's ColumnParentID (1). The second pairs AWNodeMedia
                    // with that table's ColumnNodeID (1), taken from the media metadata's own
                    // index constants rather than this class's.
                    LinkData = new[]
                    {
                        new DbLink(NextDbUtil.AWNode, ColumnParentID, LinkRemove.Default),
                        new DbLink(NextDbUtil.AWNodeMedia, NextDbAWNodeMediaMetaData.ColumnNodeID, LinkRemove.Default)
                    };
                }
                return LinkData;
            }
        }

        #endregion

        #region Properties

        public DbTable Table => TableData;

        /// <summary>
        /// The explicit interface member forwards to the static property, so interface callers
        /// trigger the same lazy build and get the same array.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link => Link;

        #endregion

        #region Fields

        private int[] _rowDataLong2IntComns;
        #endregion

        #region Construction / Destruction

        public int[] Compatibility_GetLongToIntColumns()
        {
            // Returns a cached one-element array whose zero-filled entry equals ColumnID.
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new int[1]);
        }

        #endregion

        /// <summary>
        /// No triggers are declared for this table.
        /// </summary>
        public NextDbTrigger[] Triggers { get; } = new NextDbTrigger[0];
    }

}
