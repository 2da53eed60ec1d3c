/*
 * Describes the SourceLink table for the NextDB layer: column index constants, the column schema,
 * an empty link list, the columns to narrow from long to int, and one update trigger. The Column*
 * constants are positions in the DbColumn array, so the constants and the array must stay in the
 * same order. The table and link arrays are built once when the type loads. The int-column list
 * and the trigger array are built on first request and then reused.
 */
using VELBELIO.Data.DB;
using System;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbSourceLinkMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant equals the position of its column in TableData below; ColumnUID, 13, is
        /// the fourteenth and last entry.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnLinkID = 1;
        public const int ColumnLinkTableID = 2;
        public const int ColumnSourceID = 3;
        public const int ColumnIsSource = 4;
        public const int ColumnStars = 5;
        public const int ColumnCalcFlags = 6;
        public const int ColumnCalculated = 7;
        public const int ColumnJustification = 8;
        public const int ColumnExternalID = 9;
        public const int ColumnCreateDate = 10;
        public const int ColumnUpdateDate = 11;
        public const int ColumnSyncVersion = 12;
        public const int ColumnUID = 13;

        /// <summary>
        /// Schema in index order. ID and UID are declared non-nullable; ExternalID is a String of
        /// length 250, while UID gives length 0.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("SourceLink", "SourceLinks", new DbColumn[]{
       new DbColumn ("ID", ColumnType.Long, 0, IndexType.PrimaryKey, LoadType.None){AllowDBNull=false},
       new DbColumn ("LinkID", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("LinkTableID", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("SourceID", ColumnType.Long, 0, IndexType.PrimaryKey, LoadType.None),
       new DbColumn ("IsSource", ColumnType.Bool, 0, IndexType.None, LoadType.None),
       new DbColumn ("Stars", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("CalcFlags", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("Calculated", ColumnType.Bool, 0, IndexType.None, LoadType.None),
       new DbColumn ("Justification", ColumnType.MemoText, 0, IndexType.None, LoadType.None),
       new DbColumn ("ExternalID", ColumnType.String, 250, IndexType.None, LoadType.None),
       new DbColumn ("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.None),
       new DbColumn ("UpdateDate", ColumnType.DateTime, 0, IndexType.PrimaryKey, LoadType.None),
       new DbColumn ("SyncVersion", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("UID", ColumnType.String, 0, IndexType.None, LoadType.None){AllowDBNull=false},
      });

        /// <summary>
        /// The static accessor and the explicit interface member return the same instance, so
        /// callers through either one see one schema.
        /// </summary>
        public static DbTable Table => TableData;

        DbTable IDbDataObjectMetaData. Table => TableData;

        /// <summary>
        /// No outgoing links are declared, so the interface Link property yields an empty array
        /// rather than null.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[] {
        };

        DbLink[] IDbDataObjectMetaData.Link => LinkData;

        /// <summary>
        /// Per-instance cache that stays null until the first call below.
        /// </summary>
        private int[] _rowDataLong2IntComns = null;

        /// <summary>
        /// Returns the indexes 0, 1 and 3 (ID, LinkID, SourceID). The first call builds the array
        /// and every later call returns that same array object, so a caller that changes its
        /// elements changes what later callers get.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns ()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] {
                    ColumnId,
                    ColumnLinkID,
                    ColumnSourceID };
            }

            return _rowDataLong2IntComns;
        }

        /// <summary>
        /// Static cache shared by all instances, filled on the first read of Triggers.
        /// </summary>
        private static NextDbTrigger[] _triggers = null;

        NextDbTrigger[] IDbRecordMetaData.Triggers => Triggers;

        private static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    // Single trigger on Update of the data object given by NextDbUtil.Fact. Its
                    // filter criterion is a tuple of column index ColumnId, value 1 and
                    // TriggerDataOption.Current. Its behavior maps ColumnLinkID to
                    // ColumnSyncVersion, and the transform ignores its second argument and returns
                    // the context's CurrentDateTime.
                    _triggers = new NextDbTrigger[]
                    {
                        new NextDbTrigger
                        {
                            DataObject = NextDbUtil.Fact,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    new Tuple<int, object, TriggerDataOption>(
                                        NextDbSourceLinkMetaData.ColumnId, 1, TriggerDataOption.Current)
                                }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior
                                {
                                    SourceColumn = NextDbSourceLinkMetaData.ColumnLinkID,
                                    DestinationColumn = NextDbSourceLinkMetaData.ColumnSyncVersion,
                                    Transform = (c,_) => c.CurrentDateTime
                                }
                            }
                        }
                    };
                }

                return _triggers;
            }
        }
    }
}
