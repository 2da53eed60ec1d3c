/*
 * Declares the MediaLink table, where each row ties a media file (MediaFileID) to a record that
 * LinkID identifies in whichever table LinkTableID names. The triggers keep that record stamped
 * with the current time. For each of Person, Fact and Source there is one insert, one delete and
 * two update triggers. Each Condition compares the row's LinkTableID with the target table's
 * LinkTableID, so only the table the row points at is touched. The time is written to column 24 of
 * a person, 12 of a fact and 10 of a source. One extra delete trigger clears column 19 on the
 * person whose media reference matches the removed file.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using System;

namespace VELBELIO.Data.NextDB.Objects 
{
    /// <summary>
    /// One to many relationship between people and facts, and media files
    /// </summary>
    public class NextDbMediaLinkMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Zero-based positions into TableData's column array; trigger filters and behaviors use
        /// these to read this row's Old and New images.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnLinkID = 1;
        /// <summary>
        /// LinkTableID selects the target table by value: it is compared against
        /// NextDbPersonMetaData, NextDbFactMetaData and NextDbSourceMetaData Table.LinkTableID.
        /// </summary>
        public const int ColumnLinkTableID = 2;
        /// <summary>
        /// MediaFileID is read only by the person delete trigger that nulls column 19, and is
        /// listed for long-to-int conversion.
        /// </summary>
        public const int ColumnMediaFileID = 3;
        public const int ColumnPrivate = 4;
        public const int ColumnFileOrder = 5;
        public const int ColumnCreateDate = 6;
        public const int ColumnUpdateDate = 7;
        /// <summary>
        /// UID is index 8; the table declares it non-nullable.
        /// </summary>
        public const int ColumnUID = 8;

        /// <summary>
        /// Shared by all instances; it stays null until Triggers is first read.
        /// </summary>
        private static NextDbTrigger[] _triggers;
        /// <summary>
        /// Thirteen triggers: three on insert, four on delete and six on update. All three target
        /// tables are covered by each operation.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                // Lazy build: the first read creates the array and every later read returns that
                // same array.
                if (_triggers == null)
                {
                    // Within one operation, the triggers differ only in target table, LinkTableID
                    // test and destination column. So a row linked to a fact passes only the Fact
                    // Condition, as long as the three tables' LinkTableIDs differ.
                    _triggers = new NextDbTrigger[]
                    {
                        new NextDbTrigger() // when a media links record is Inserted and links to Person, touch the UpdateDate column of that person
                        {
                            // The Condition converts the New LinkTableID to Int32 before
                            // comparing; a row whose LinkTableID matches no target table stamps
                            // nothing. The filter then picks the person whose column 0 equals the
                            // new LinkID.
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Insert,

                            Condition = (c) => (IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter
                            { 
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                { 
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            { 
                                new TriggerBehavior()
                                { 
                                    // The Transform returns c.CurrentDateTime, so column 24 of
                                    // that person gets the context time; nothing from LinkID
                                    // itself is written.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID, 
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        new NextDbTrigger() // when a media links record is Inserted and links to Fact, touch the UpdateDate column of that fact
                        {
                            DataObject = NextDbUtil.Fact,
                            Operation = TriggerOperation.Insert,

                            Condition = (c) => (IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbFactMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Fact targets receive the time in column 12 rather than 24;
                                    // the filter still matches the fact whose column 0 equals
                                    // LinkID.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 12,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        new NextDbTrigger() // when a media links record is Inserted and links to Source, touch the UpdateDate column of that source
                        {
                            DataObject = NextDbUtil.Source,
                            Operation = TriggerOperation.Insert,

                            Condition = (c) => (IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbSourceMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Source targets receive the time in column 10; otherwise
                                    // identical to the person and fact insert triggers.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 10,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Person deletion trigger to update Person.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Delete,

                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Deletes test the Old LinkTableID, the removed row's values,
                                    // and stamp column 24 of the person named by the old LinkID.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },
                        // Person deletion trigger to clear the person's reference to the unlinked media file
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Delete,

                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.Old),
                                    new Tuple<int, int, TriggerDataOption>(19, NextDbMediaLinkMetaData.ColumnMediaFileID, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The second delete trigger for persons requires two matches:
                                    // the person's column 0 equals the old LinkID, and its column
                                    // 19 equals the old MediaFileID. The Transform returns null,
                                    // so column 19 is cleared only when it still points at the
                                    // removed file; a person whose column 19 holds another file is
                                    // left alone. Unlike the others, this behavior names ColumnId
                                    // as its SourceColumn.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnId,
                                    DestinationColumn = 19,
                                    Transform = (c,d) => null
                                }
                            }
                        },

                        // Fact deletion trigger to update Fact.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Fact,
                            Operation = TriggerOperation.Delete,

                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbFactMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The removed row's old LinkID selects the fact, which gets
                                    // the time in column 12.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 12,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Source deletion trigger to update Source.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Source,
                            Operation = TriggerOperation.Delete,

                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbSourceMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The removed row's old LinkID selects the source, which gets
                                    // the time in column 10.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 10,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },
                        
                        // Person update trigger to update Person.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The update triggers have no test of which columns changed,
                                    // so editing only Private or FileOrder still stamps the linked
                                    // record. This New-image trigger stamps the person the row now
                                    // points at.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Fact update trigger to update Fact.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Fact,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbFactMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // New-image update for facts: it stamps column 12 of the fact
                                    // the row points at after the update.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 12,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Source update trigger to update Source.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Source,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbSourceMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // New-image update for sources: it stamps column 10 of the
                                    // source the row points at after the update.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 10,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Person update trigger to update the previously linked Person.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The Old-image twin: it stamps the person the row pointed at
                                    // before the update. For example, if a row moves from person 3
                                    // to fact 8, this trigger stamps person 3 and the New-image
                                    // fact trigger stamps fact 8. If nothing about the link moves,
                                    // the same person is stamped by both variants.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Fact update trigger to update Fact.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Fact,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbFactMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Old-image update for facts: column 12 of the fact named by
                                    // the pre-update LinkID, and only if the old LinkTableID was
                                    // the fact table's.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 12,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Source update trigger to update Source.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Source,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbSourceMetaData.Table.LinkTableID),

                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Old-image update for sources: column 10 of the source named
                                    // by the pre-update LinkID. This is the last of the thirteen
                                    // triggers.
                                    SourceColumn = NextDbMediaLinkMetaData.ColumnLinkID,
                                    DestinationColumn = 10,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        }
                    };
                }
                // Returns the cached array itself, so a caller that edits its elements changes the
                // triggers seen by every later reader.
                return _triggers;
            }
        }

        /// <summary>
        /// Static table layout whose array order defines the column indices above; only ID and
        /// UpdateDate are marked IndexType.Primary here.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("MediaLink", "MediaLink", new DbColumn[]
        { 
            new DbColumn("ID", ColumnType.LongInt, 0, IndexType.Primary){ AllowDBNull = false},      // 0 
            new DbColumn("LinkID" , ColumnType.LongInt, 0, IndexType.None ),                         // 1
            new DbColumn("LinkTableID" , ColumnType.LongInt, 0, IndexType.None ),                    // 2
            new DbColumn("MediaFileID" , ColumnType.LongInt, 0, IndexType.None ),                    // 3
            new DbColumn("Private" , ColumnType.Boolean, 0, IndexType.None ),                        // 4
            new DbColumn("FileOrder" , ColumnType.LongInt, 0, IndexType.None ),                      // 5
            new DbColumn("CreateDate" , ColumnType.DateTime, 0, IndexType.None ),                    // 6
            new DbColumn( "UpdateDate" , ColumnType.DateTime, 0, IndexType.Primary ),                // 7
            new DbColumn("UID", ColumnType.Object, 0, IndexType.None){ AllowDBNull = false} 
        });
        /// <summary>
        /// Empty array: the table declares no links, and callers get a zero-length array rather
        /// than null.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[0];

        /// <summary>
        /// The public static accessor and the interface member below both return the same static
        /// TableData object.
        /// </summary>
        public static DbTable Table => TableData;
        /// <summary>
        /// Explicit interface implementations let code holding only the interfaces reach the static
        /// layout, links and triggers through an instance.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table => TableData;
        DbLink[] IDbDataObjectMetaData.Link => LinkData;
        /// <summary>
        /// Routes through the lazy Triggers getter, so the first call through the interface builds
        /// the array.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers => Triggers;

        /// <summary>
        /// Returns the indices of ID, LinkID and MediaFileID. LinkTableID and FileOrder are also
        /// LongInt but are not in the list.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                // Built once per instance on first call; later calls on the same object return
                // this same array.
                _rowDataLong2IntComns = new int[ ] { NextDbMediaLinkMetaData.ColumnId, NextDbMediaLinkMetaData.ColumnLinkID, NextDbMediaLinkMetaData.ColumnMediaFileID };
            }
            return _rowDataLong2IntComns;
        }
        /// <summary>
        /// Null until Compatibility_GetLongToIntColumns first runs on this instance.
        /// </summary>
        private int[] _rowDataLong2IntComns;
    }
}
