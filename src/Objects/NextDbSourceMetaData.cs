/*
 * Describes the Source table: column index constants, the column schema, the dependent tables
 * whose rows are removed with a source, the columns narrowed from long to int, and a trigger fired
 * by SourceLink updates. Link and Triggers are built on first read into static caches that every
 * instance reuses, while the int-column list is cached per instance. The SourceLink entries in
 * both Link and Triggers refer to NextDbSourceLinkMetaData.ColumnSourceID, which ties the two
 * metadata classes together.
 */
using VELBELIO.Data.DB;
using System;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbSourceMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Constants are positions in TableData; ColumnExternalID, 8, points at the column stored
        /// under the name PID.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnMasterSourceID = 1;
        public const int ColumnPageNumber = 2;
        public const int ColumnComment = 3;
        public const int ColumnIncludeComment = 4;
        public const int ColumnFootnote = 5;
        public const int ColumnAbbreviated = 6;
        public const int ColumnMediaLinkedCounts = 7;
        public const int ColumnExternalID = 8;
        public const int ColumnCreateDate = 9;
        public const int ColumnUpdateDate = 10;
        public const int ColumnSyncVersion = 11;
        public const int ColumnUID = 12;

        /// <summary>
        /// Null until the first read of Link.
        /// </summary>
        private static DbLink[] LinkData = null;
        public static DbLink[] Link
        {
            get
            {
                if (LinkData == null)
                {
                    // Five links, each with LinkRemove.Cascade. Only the SourceLink entry names
                    // its column through a constant, ColumnSourceID (3) of the SourceLink table;
                    // the others pass 1.
                    LinkData = new[]
                    {
                        new DbLink(NextDbUtil.Note, 1, LinkRemove.Cascade),
                        new DbLink(NextDbUtil.Task, 1, LinkRemove.Cascade),
                        new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.Cascade),
                        new DbLink(NextDbUtil.SourceLink, NextDbSourceLinkMetaData.ColumnSourceID, LinkRemove.Cascade),
                        new DbLink(NextDbUtil.WebLink, 1, LinkRemove.Cascade)
                    };
                }

                return LinkData;
            }
        }

        /// <summary>
        /// Static, so one trigger array serves all instances.
        /// </summary>
        private static NextDbTrigger[] _triggers = null;

        NextDbTrigger[] IDbRecordMetaData.Triggers => Triggers;

        private static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    // Fires on Update of SourceLink rows. The criterion tuple pairs SourceLink's
                    // ColumnSourceID with the value 0 and TriggerDataOption.Current. The behavior
                    // takes source column 0 and writes the context's CurrentDateTime into this
                    // table's ColumnSyncVersion, ignoring the transform's second argument.
                    _triggers = new NextDbTrigger[]
                    {
                        new NextDbTrigger
                        {
                            DataObject = NextDbUtil.SourceLink,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    new Tuple<int, object, TriggerDataOption>(
                                        NextDbSourceLinkMetaData.ColumnSourceID, 0, TriggerDataOption.Current)
                                }
                            },
                            Behaviors = new[]
                            {
                                new TriggerBehavior
                                {
                                    // ColumnSyncVersion here is this class's constant, 11, not the
                                    // SourceLink constant, 12.
                                    SourceColumn = 0,
                                    DestinationColumn = ColumnSyncVersion,
                                    Transform = (c,_) => c.CurrentDateTime
                                }
                            }
                        }
                    };
                }

                return _triggers;
            }
        }

        /// <summary>
        /// Schema in the same order as the constants. ID and UID are non-nullable, and ID,
        /// MasterSourceID and UpdateDate carry IndexType.PrimaryKey.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable ("Source", "Sources", new DbColumn[]{
       new DbColumn ("ID", ColumnType.Long, 0, IndexType.PrimaryKey, LoadType.None){AllowDBNull=false},
       new DbColumn ("MasterSourceID", ColumnType.Long, 0, IndexType.PrimaryKey, LoadType.None),
       new DbColumn ("PageNumber", ColumnType.String, 10001, IndexType.None, LoadType.None),
       new DbColumn ("Comment", ColumnType.MemoText, 0, IndexType.None, LoadType.None),
       new DbColumn ("IncludeComment", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("Footnote", ColumnType.String, 10001, IndexType.None, LoadType.None),
       new DbColumn ("Abbreviated", ColumnType.String, 1001, IndexType.None, LoadType.None),
       new DbColumn ("MediaLinkedCounts", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("PID", ColumnType.String, 250, IndexType.None, LoadType.None),
       new DbColumn ("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.None),
       new DbColumn ("UpdateDate", ColumnType.DateTime, 0, IndexType.PrimaryKey, LoadType.None),
       new DbColumn ("SyncVersion", ColumnType.Long, 0, IndexType.None, LoadType.None),
       new DbColumn ("UID", ColumnType.String, 0, IndexType.None, LoadType.None){AllowDBNull=false}
    });

        /// <summary>
        /// Both accessors hand out the same static table object.
        /// </summary>
        public static DbTable Table => TableData;

        DbTable IDbDataObjectMetaData.Table => TableData;

        /// <summary>
        /// Goes through the Link getter, so a first read through the interface also builds the
        /// array.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link => Link;

        private int[] _rowDataLong2IntComns = null;

        public int[] Compatibility_GetLongToIntColumns ()
        {
            if (_rowDataLong2IntComns == null)
            {
                // Indexes 0 and 1 (ID, MasterSourceID). The array is built on the first call and
                // the same array is returned afterwards.
                _rowDataLong2IntComns = new int[] { ColumnId, ColumnMasterSourceID };
            }

            return _rowDataLong2IntComns;
        }
    }
}
