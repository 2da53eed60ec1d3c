/*
 * Describes the note record to the NextDB layer: ten columns whose positions the Column* constants
 * mirror, no dependent links, and triggers that keep an owner record's UpdateDate current. A note
 * points at its owner through two columns, with LinkTableID matching the owning table's
 * LinkTableID and LinkID holding the owner's ID. For each of five owner kinds (person,
 * relationship, source, media file, fact) there are three triggers. Two fire on update, one
 * following the old link and one the new, and one fires on delete following the old link. Each
 * writes CurrentDateTime into the matched owner's UpdateDate, and all definitions are static and
 * shared by every instance.
 */
#region Using

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using System;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbNoteMetaData : IDbRecordMetaData
    {
        #region SQL

        /// <summary>
        /// Positions in the TableData array below; triggers index Old and New row values with them,
        /// so they must change together with the column order.
        /// </summary>
        public const int ColumnId       = 0;
        public const int ColumnLinkID   = 1;
        public const int ColumnLinkTableID = 2;
        public const int ColumnCategory = 3;
        public const int ColumnCreateDate = 4;
        public const int ColumnUpdateDate = 5;
        public const int ColumnPrivate  = 6;
        public const int ColumnNoteText = 7;
        public const int ColumnSyncVersion = 8;
        public const int ColumnUID      = 9;
        

        /// <summary>
        /// Column titles come from NextDbNote constants and nameof, so renaming those members
        /// renames the stored columns. ID is the non-nullable primary key, UID is also
        /// non-nullable, and UpdateDate is the one other indexed column. The note text is HugeText
        /// with 0 as its size argument, while Category is Text with 1001.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("Note", "Notes", new DbColumn[] {
            new DbColumn(nameof(NextDbNote.ID),				ColumnType.Integer, 0, IndexType.PrimaryKey, LoadType.Auto) { AllowDBNull = false },
            new DbColumn(NextDbNote.ColumnTitleLinkID,			ColumnType.Integer, 0, IndexType.None,       LoadType.Auto),
            new DbColumn(NextDbNote.ColumnTitleLinkTableID,	ColumnType.Integer, 0, IndexType.None,       LoadType.Auto),
            new DbColumn(NextDbNote.ColumnTitleCategory,		ColumnType.Text,  1001,    IndexType.None,       LoadType.Auto),
            new DbColumn(nameof(NextDbNote.CreateDate),		ColumnType.DateTime, 0, IndexType.None,       LoadType.Auto),
            new DbColumn(NextDbNote.ColumnTitleUpdateDate,		ColumnType.DateTime, 0, IndexType.Index,       LoadType.Auto),
            new DbColumn(NextDbNote.ColumnTitlePrivate,		ColumnType.Boolean, 0, IndexType.None,       LoadType.Auto),
            new DbColumn(NextDbNote.ColumnTitleNoteText,		ColumnType.HugeText,   0,   IndexType.None,       LoadType.Auto),
            new DbColumn(nameof(NextDbNote.SyncVersion),	ColumnType.Integer, 0,     IndexType.None,       LoadType.Auto),
            new DbColumn(NextDbNote.ColumnTitleUID,		    ColumnType.Text,     0,     IndexType.None,       LoadType.Auto) { AllowDBNull = false },
        });

        /// <summary>
        /// Exposed statically in the same way as the other metadata classes, whose
        /// Table.LinkTableID values the triggers below read to recognise a note's owner kind.
        /// </summary>
        public static DbTable Table
        {
            get { return TableData; }
        }

        /// <summary>
        /// An empty array: no data object is registered as linking to a note, so removing a note
        /// has no cascade or set-null rule to apply.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[] { };

        #endregion

        #region IDbTrigger Triggers

        private static NextDbTrigger[] _triggers;
        /// <summary>
        /// Built on first read and cached in _triggers; reached only through the explicit
        /// IDbRecordMetaData.Triggers member below.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    // Fifteen triggers, three per owner kind in the same order: update matched on
                    // Old values, update matched on New values, delete matched on Old values. Each
                    // condition converts the note's LinkTableID to Int32 and compares it with the
                    // owner table's LinkTableID. Each filter selects the owner row whose ID equals
                    // the note's LinkID from the same side, and each transform ignores that value
                    // and returns CurrentDateTime for the owner's UpdateDate. Adding an owner kind
                    // means adding all three in step.
                    _triggers = new NextDbTrigger[] {
                        new NextDbTrigger{ 
                            // Example: a note linked to person 42 is edited to point at source 7.
                            // The Old-value person trigger sees the person table's LinkTableID and
                            // stamps person 42, and the New-value source trigger stamps source 7.
                            // The New-value person and Old-value source triggers do not match. If
                            // the owner is unchanged, both update triggers of that kind match and
                            // the same owner is stamped twice with the same time. A deleted note
                            // stamps only its last owner, since delete triggers read only Old
                            // values.
                            DataObject = NextDbUtil.Person,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update, 
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbPersonMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }}, 
                            Behaviors = new []{new TriggerBehavior(){ SourceColumn = ColumnLinkID, DestinationColumn = NextDbPersonMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime, }}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Person,
                            Condition = c => IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbPersonMetaData.ColumnId, ColumnLinkID, TriggerDataOption.New) }},
                            Behaviors = new []{new TriggerBehavior(){ SourceColumn = ColumnLinkID, DestinationColumn = NextDbPersonMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime, }}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Person,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbPersonMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbPersonMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){ SourceColumn = ColumnLinkID, DestinationColumn = NextDbPersonMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime, }}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Relationship,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbRelationshipMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbRelationshipMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbRelationshipMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Relationship,
                            Condition = c => IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbRelationshipMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbRelationshipMetaData.ColumnId, ColumnLinkID, TriggerDataOption.New) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbRelationshipMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Relationship,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbRelationshipMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbRelationshipMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbRelationshipMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Source,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbSourceMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbSourceMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbSourceMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Source,
                            Condition = c => IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbSourceMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbSourceMetaData.ColumnId, ColumnLinkID, TriggerDataOption.New) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbSourceMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Source,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbSourceMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbSourceMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbSourceMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },		

                        new NextDbTrigger{
                            DataObject = NextDbUtil.MediaFile,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbMediaFileMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbMediaFileMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbMediaFileMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },	

                        new NextDbTrigger{
                            DataObject = NextDbUtil.MediaFile,
                            Condition =c => IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbMediaFileMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbMediaFileMetaData.ColumnId, ColumnLinkID, TriggerDataOption.New) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbMediaFileMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },	

                        new NextDbTrigger{
                            DataObject = NextDbUtil.MediaFile,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbMediaFileMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbMediaFileMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbMediaFileMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },	

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Fact,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbFactMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbFactMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbFactMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },	
                        
                        new NextDbTrigger{
                            DataObject = NextDbUtil.Fact,
                            Condition = c => IntegralUnboxing.ToInt32(c.New[ColumnLinkTableID]) == NextDbFactMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbFactMetaData.ColumnId, ColumnLinkID, TriggerDataOption.New) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbFactMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },	

                        new NextDbTrigger{
                            DataObject = NextDbUtil.Fact,
                            Condition = c => IntegralUnboxing.ToInt32(c.Old[ColumnLinkTableID]) == NextDbFactMetaData.Table.LinkTableID,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter{ Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbFactMetaData.ColumnId, ColumnLinkID, TriggerDataOption.Old) }},
                            Behaviors = new []{new TriggerBehavior(){SourceColumn = ColumnLinkID, DestinationColumn = NextDbFactMetaData.ColumnUpdateDate, Transform = (c, d) => c.CurrentDateTime,}}
                        },	
                    };
                }
                // Later reads return this same cached array, so the trigger objects are shared by
                // every caller.
                return _triggers;
            }
        }

        #endregion

        #region Compatibility - Trigger conversion

        private int[] _rowDataLong2IntComns;

        /// <summary>
        /// Returns the column indexes listed for trigger conversion compatibility: ID and LinkID,
        /// the latter being the value every trigger filter uses as the owner's ID. The array is
        /// built once per instance and the same one is returned on later calls.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new[]
                {
                    ColumnId,
                    ColumnLinkID,
                };
            }

            return _rowDataLong2IntComns;
        }

        #endregion

        /// <summary>
        /// The explicit interface members route to the static data, so all instances share one
        /// table definition, one empty link list and one trigger set.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            // Returns the shared empty array, so callers get an empty list of links rather than
            // null.
            get { return LinkData; }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers; }
        }
    }
}
