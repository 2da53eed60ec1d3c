/*
 * Declares the ChildRelationship table, with eleven columns in a fixed order, and the triggers
 * that stamp linked rows when a row of this table changes. Each trigger names a target table
 * (Person or Relationship), the operation on this table that fires it, an optional Condition over
 * the Old and New images, and a Filter that pairs a target column with a column of this row. Each
 * one also holds a Behavior whose Transform yields the value to write into a target column. The
 * column constants, the table layout and every trigger's column numbers are positional and must
 * stay in step. The trigger array is built on first read and then cached in a static field.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using System;

namespace VELBELIO.Data.NextDB.Objects 
{
    /// <summary>
    /// Metadata for people's relationship participation.
    /// </summary>
    public class NextDbChildRelationshipMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Zero-based positions into TableData's column array; each constant must equal the index
        /// of the matching DbColumn below, or every trigger and row lookup reads the wrong field.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnPersonId = 1;
        public const int ColumnRelationshipId = 2;
        /// <summary>
        /// Nature1, Nature2 and Preferred are the only columns the update triggers compare between
        /// Old and New.
        /// </summary>
        public const int ColumnNature1 = 3;
        public const int ColumnNature2 = 4;
        public const int ColumnChildOrder = 5;
        /// <summary>
        /// Private and ChildOrder sit outside every Condition, so changing them alone fires no
        /// update trigger.
        /// </summary>
        public const int ColumnPrivate = 6;
        public const int ColumnPreferred = 7;
        public const int ColumnCreateDate = 8;
        public const int ColumnUpdateDate = 9;
        /// <summary>
        /// UID is the last column, index 10, and the table declares it non-nullable.
        /// </summary>
        public const int ColumnUID = 10;

        /// <summary>
        /// Shared by all instances; it stays null until Triggers is first read.
        /// </summary>
        private static NextDbTrigger[] _triggers;
        /// <summary>
        /// Eight triggers in all: four on update, two on delete and two on insert, each aimed at
        /// either Person or Relationship.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                // Lazy build: the first read creates the array and every later read returns that
                // same array.
                if (_triggers == null)
                {
                    // The update triggers come in Old/New pairs per target, so a row whose
                    // PersonID or RelationshipID changes stamps both the record it left and the
                    // record it joined.
                    _triggers = new NextDbTrigger[]
                    {
                        new NextDbTrigger()
                        {
                            // Fires only when Nature1, Nature2 or Preferred changes; editing
                            // ChildOrder or Private alone leaves the linked person's stamp as it
                            // was. A null value reads as 0, so a null Preferred counts as false.
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnNature1]) != IntegralUnboxing.ToInt32(c.New[ColumnNature1]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnNature2]) != IntegralUnboxing.ToInt32(c.New[ColumnNature2]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnPreferred]) != IntegralUnboxing.ToInt32(c.New[ColumnPreferred])),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnPersonId, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The Transform ignores the row data and returns
                                    // c.CurrentDateTime, so column 24 of the matched person
                                    // receives the trigger context's time. The match comes from
                                    // PersonID read from the Old image.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnPersonId,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnNature1]) != IntegralUnboxing.ToInt32(c.New[ColumnNature1]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnNature2]) != IntegralUnboxing.ToInt32(c.New[ColumnNature2]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnPreferred]) != IntegralUnboxing.ToInt32(c.New[ColumnPreferred])),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnRelationshipId, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Same shape as the person trigger, but it targets the
                                    // Relationship table through RelationshipID (Old image) and
                                    // writes the time into column index 10, the value of this
                                    // class's ColumnUID.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnRelationshipId,
                                    DestinationColumn = NextDbChildRelationshipMetaData.ColumnUID,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnNature1]) != IntegralUnboxing.ToInt32(c.New[ColumnNature1]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnNature2]) != IntegralUnboxing.ToInt32(c.New[ColumnNature2]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnPreferred]) != IntegralUnboxing.ToInt32(c.New[ColumnPreferred])),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnPersonId, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The New-image twin of the first trigger. When PersonID is
                                    // unchanged, both filters find the same person, so that person
                                    // is stamped by both triggers. If only PersonID changes, say
                                    // from 5 to 7, the Condition is false and neither person is
                                    // stamped.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnPersonId,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Update,
                            Condition = (c) => (IntegralUnboxing.ToInt32(c.Old[ColumnNature1]) != IntegralUnboxing.ToInt32(c.New[ColumnNature1]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnNature2]) != IntegralUnboxing.ToInt32(c.New[ColumnNature2]) ||
                                                IntegralUnboxing.ToInt32(c.Old[ColumnPreferred]) != IntegralUnboxing.ToInt32(c.New[ColumnPreferred])),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnRelationshipId, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The New-image twin of the relationship update trigger; it
                                    // stamps the relationship the row now points to, with the same
                                    // column 10 target.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnRelationshipId,
                                    DestinationColumn = NextDbChildRelationshipMetaData.ColumnUID,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Person deletion trigger to update Person.UpdateDate
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnPersonId, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Delete triggers carry no Condition, so every deleted row
                                    // stamps its person. The filter reads PersonID from the Old
                                    // image, which holds the removed row's values.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnPersonId,
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        // Relationship deletion trigger to update ChildRelationship.UID
                        new NextDbTrigger()
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                {
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnRelationshipId, TriggerDataOption.Old)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Every deletion stamps column index 10 of the relationship
                                    // named by the removed row's RelationshipID.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnRelationshipId,
                                    DestinationColumn = NextDbChildRelationshipMetaData.ColumnUID,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        new NextDbTrigger() // when a child relationship record is Inserted, touch the UpdateDate column of the linked person
                        {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Insert,

                            Filter = new TriggerFilter
                            { 
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                { 
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnPersonId, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            { 
                                new TriggerBehavior()
                                { 
                                    // Insert triggers carry no Condition either, so every new row
                                    // stamps its person. The match reads PersonID from the New
                                    // image.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnPersonId, 
                                    DestinationColumn = 24,
                                    Transform = (c,d) => c.CurrentDateTime
                                }
                            }
                        },

                        new NextDbTrigger() // When a relationshp record is inserted, updates the ChildRelationship.UID value
                        {
                            DataObject = NextDbUtil.Relationship,
                            Operation = TriggerOperation.Insert,
                            Filter = new TriggerFilter
                            { 
                                Criteria = new Tuple<int, int, TriggerDataOption>[]
                                { 
                                    new Tuple<int, int, TriggerDataOption>(NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnRelationshipId, TriggerDataOption.New)
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            { 
                                new TriggerBehavior()
                                { 
                                    // Every insert writes the current time into column index 10 of
                                    // the relationship named by the new row's RelationshipID.
                                    SourceColumn = NextDbChildRelationshipMetaData.ColumnRelationshipId, 
                                    DestinationColumn = NextDbChildRelationshipMetaData.ColumnUID,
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
        /// Static table layout; array order defines the column indices the constants above refer
        /// to. ID, PersonID, RelationshipID and UpdateDate are all marked IndexType.Primary.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("ChildRelationship", "ChildRelationships", new DbColumn[]
        { 
            new DbColumn("ID", ColumnType.LongInt, 0, IndexType.Primary){ AllowDBNull = false},      // 0 
            new DbColumn("PersonID" , ColumnType.LongInt, 0, IndexType.Primary ),                    // 1
            new DbColumn("RelationshipID", ColumnType.LongInt, 0, IndexType.Primary),                // 2
            new DbColumn("Nature1", ColumnType.LongInt, 0, IndexType.None),                          // 3
            new DbColumn("Nature2", ColumnType.LongInt, 0, IndexType.None),                          // 4
            new DbColumn("ChildOrder", ColumnType.LongInt, 0, IndexType.None),                       // 5
            new DbColumn("Private", ColumnType.Boolean, 0, IndexType.None),                          // 6
            new DbColumn("Preferred", ColumnType.Boolean, 0, IndexType.None),                        // 7
            new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None),                      // 8
            new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Primary),                   // 9
            new DbColumn("UID", ColumnType.Object, 0, IndexType.None){ AllowDBNull = false}          // 10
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
        /// Explicit interface implementations let code holding only IDbDataObjectMetaData or
        /// IDbRecordMetaData reach the static layout, links and triggers through an instance.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table => TableData;
        DbLink[] IDbDataObjectMetaData.Link => LinkData;
        /// <summary>
        /// Routes through the lazy Triggers getter, so the first call through the interface builds
        /// the array.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers => Triggers;
        
        /// <summary>
        /// Returns the indices of the ID, PersonID and RelationshipID columns. Nature1, Nature2 and
        /// ChildOrder are also LongInt but are not in the list.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            // Per-instance cache, unlike the static trigger array: each metadata object builds its
            // own three-element array on first call.
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[ ] { NextDbChildRelationshipMetaData.ColumnId, NextDbChildRelationshipMetaData.ColumnPersonId, NextDbChildRelationshipMetaData.ColumnRelationshipId };
            }
            return _rowDataLong2IntComns;
        }
        /// <summary>
        /// Null until Compatibility_GetLongToIntColumns first runs; later calls return this same
        /// array.
        /// </summary>
        private int[] _rowDataLong2IntComns;
    }
}
