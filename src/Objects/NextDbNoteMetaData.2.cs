/*
 * Describes the Note table to the NextDb data layer: the index of each column, the column
 * definitions, an empty link list, and triggers that write a time value into the record a note is
 * attached to. A note points at its owner through two values: LinkTableID says which table and
 * LinkID says which row. Every trigger keys on those two values. The trigger array is built on the
 * first read of Triggers and is then shared by all instances. Compatibility_GetLongToIntColumns
 * separately reports ColumnId and ColumnLinkID by index.
 */
using System;

using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Serves the same shared table and trigger objects through IDbRecordMetaData and
    /// IDbDataObjectMetaData, and through static members for callers without an instance.
    /// </summary>
    public class NextDbNoteMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        /// <summary>
        /// Each constant is the position of a column in a row. It must equal the index of the
        /// matching DbColumn in the array passed to TableData, or rows are read into the wrong
        /// fields. For example, ColumnLinkTableID is 2, which matches the third DbColumn,
        /// "LinkTableID".
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnLinkID = 1;
        public const int ColumnLinkTableID = 2;
        public const int ColumnCategory = 3;
        public const int ColumnCreateDate = 4;
        /// <summary>
        /// Index 5 is the column stored under the name "ModifyDate", even though the constant is
        /// named ColumnUpdateDate.
        /// </summary>
        public const int ColumnUpdateDate = 5;
        public const int ColumnPrivate = 6;
        public const int ColumnNoteText = 7;
        public const int ColumnUID = 8;
        

        #region Static Fields

        /// <summary>
        /// Columns are listed in the same order as the constants above. ID and UID are set to
        /// AllowDBNull = false. ID and ModifyDate get IndexType.Default and the others get
        /// IndexType.None. Category is the only column with a nonzero size argument (1001), and
        /// NoteText is the only Memo column.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("Note", "Notes", new DbColumn[] { new DbColumn("ID", ColumnType.Long, 0, IndexType.Default, LoadType.Normal) { AllowDBNull = false }, new DbColumn("LinkID", ColumnType.Long, 0, IndexType.None, LoadType.Normal), new DbColumn("LinkTableID", ColumnType.Long, 0, IndexType.None, LoadType.Normal), new DbColumn("Category", ColumnType.String, 1001, IndexType.None, LoadType.Normal), new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Normal), new DbColumn("ModifyDate", ColumnType.DateTime, 0, IndexType.Default, LoadType.Normal), new DbColumn("Private", ColumnType.Boolean, 0, IndexType.None, LoadType.Normal), new DbColumn("NoteText", ColumnType.Memo, 0, IndexType.None, LoadType.Normal), new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Normal) { AllowDBNull = false } } );
        /// <summary>
        /// This is an empty array rather than null, so callers of Link can iterate it without a
        /// null check.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[] {  };

        /// <summary>
        /// Static access for code without an instance; it returns the same NextDbTable object as
        /// the interface property below.
        /// </summary>
        public static DbTable Table
        {
            get { return TableData; }
        }

        /// <summary>
        /// The explicit implementation also reads TableData, so the interface view and the static
        /// Table always give the same object.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        /// <summary>
        /// Always returns the empty LinkData array. In the code shown, a note's tie to its owner is
        /// carried by the LinkID and LinkTableID columns and the triggers below, not by DbLink
        /// entries.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return LinkData; }
        }

        #endregion
        #region Static Trigger Field

        /// <summary>
        /// Cache for the trigger array. It is static, so one array is shared by every instance, and
        /// it stays null until Triggers is first read.
        /// </summary>
        private static NextDbTrigger[] _triggers;
        /// <summary>
        /// The interface property forwards to the private static property, so the lazy build
        /// happens in one place.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers; }
        }

        private static NextDbTrigger[] Triggers
        {
            get
            {
                // The array is built only on the first read; every later read returns the cached
                // array.
                if (_triggers == null)
                {
                    // Fifteen triggers: two Update triggers and one Delete trigger for each of
                    // Person, Relationship, Source, MediaFile and Fact. The first Update trigger
                    // tests the note's Old values and the second its New values. When an update
                    // moves a note from one owner to another, both the previous and the current
                    // owner are stamped.
                    _triggers = new NextDbTrigger[] { 
					//LinkTableUpdate
					new NextDbTrigger
						{
							// Condition reads index 2 of the row, which is the position of
							// ColumnLinkTableID, and compares it with the owner table's
							// LinkTableID. The value goes through IntegralUnboxing.ToInt32 because
							// LinkTableID is a Long column, and a plain (int) cast in C# throws on
							// a boxed long. The filter tuple pairs 0 with ColumnLinkID, taken from
							// the Old row.
							DataObject = NextDbUtil.Person, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbPersonMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Worked case: a note whose LinkTableID equals the Person
									// table's LinkTableID is updated from LinkID 42 to LinkID 57.
									// This trigger uses the Old values (42), and the next trigger
									// uses the New values (57). Each writes c.CurrentDateTime into
									// column 24 of the Person record its filter selects. The
									// transform ignores its second argument and the source value.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 24,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
						//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Person, 
							Condition = c => IntegralUnboxing.ToInt32((c.New[2])) == NextDbPersonMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.New)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Same as the trigger above, but Condition and filter read the
									// note's New values, so this one targets the owner the note
									// points to after the update.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 24,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
					//LinkTableInsertDelete
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Person, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbPersonMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Delete, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Delete trigger. Condition and filter use the Old values, the
									// row as it was before removal, so the owner that lost the
									// note gets column 24 stamped.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 24,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Relationship, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbRelationshipMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// The Relationship triggers repeat the Person pattern; only
									// the owner table in Condition and the destination column
									// change. Destination indexes depend on the owner table: 24
									// for Person, 10 for Relationship, Source and MediaFile, and
									// 12 for Fact. If one of those tables' column layouts changes,
									// the matching number here must change with it.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
						//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Relationship, 
							Condition = c => IntegralUnboxing.ToInt32((c.New[2])) == NextDbRelationshipMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.New)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Relationship variant that uses the note's New values, so the
									// owner after the update is stamped.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
					//LinkTableInsertDelete
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Relationship, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbRelationshipMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Delete, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Relationship delete variant, which reads only Old values.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Source, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbSourceMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Source owner, following the same three-trigger pattern with
									// destination column 10, using Old values on update.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
						//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Source, 
							Condition = c => IntegralUnboxing.ToInt32((c.New[2])) == NextDbSourceMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.New)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Source variant that uses the New values after an update.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
					//LinkTableInsertDelete
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Source, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbSourceMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Delete, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Source delete variant, which stamps column 10 of the former
									// owner.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.MediaFile, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbMediaFileMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// MediaFile owner, also writing destination column 10; this
									// first trigger uses Old values on update.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
						//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.MediaFile, 
							Condition = c => IntegralUnboxing.ToInt32((c.New[2])) == NextDbMediaFileMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.New)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// MediaFile variant that uses New values after the update.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
					//LinkTableInsertDelete
					new NextDbTrigger
						{
							DataObject = NextDbUtil.MediaFile, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbMediaFileMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Delete, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// MediaFile delete variant, which uses the Old row.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 10,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Fact, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbFactMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Fact owner, the only one whose destination column is 12;
									// this trigger uses Old values on update.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 12,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
						//LinkTableUpdate
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Fact, 
							Condition = c => IntegralUnboxing.ToInt32((c.New[2])) == NextDbFactMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Update, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.New)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Fact variant that uses New values after the update.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 12,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						},
					//LinkTableInsertDelete
					new NextDbTrigger
						{
							DataObject = NextDbUtil.Fact, 
							Condition = c => IntegralUnboxing.ToInt32((c.Old[2])) == NextDbFactMetaData.Table.LinkTableID,
							Operation = TriggerOperation.Delete, 
							Filter = new TriggerFilter 
							{ 
								Criteria = new Tuple<int,int,TriggerDataOption>[] 
								{
									Tuple.Create(0, NextDbNoteMetaData.ColumnLinkID, TriggerDataOption.Old)},
							},
							Behaviors = new TriggerBehavior[] 
							{
								//What is the change we need in the record? Change the date modified here...
								new TriggerBehavior 
								{
									// Fact delete variant; it is the last element, so the array
									// holds fifteen triggers in the order Person, Relationship,
									// Source, MediaFile, Fact.
									SourceColumn = ColumnLinkID,
									DestinationColumn = 12,
									Transform = (c, d) => c.CurrentDateTime
								}
							}
						}
					};
				}
                // The cached array is returned by reference, so changing an element affects every
                // later reader on any instance.
                return _triggers;
				}
				
			}
			
			/// <summary>
			/// Unlike _triggers, this is an instance field, so each NextDbNoteMetaData instance
			/// builds its own array on first call.
			/// </summary>
			private int[] _rowDataLong2IntComns;

       
        /// <summary>
        /// Returns {0, 1}, the indexes of ID and LinkID. The array is created on the first call,
        /// and later calls on the same instance return that same reference.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                // The array is built from the constants rather than literal numbers, so it follows
                // any renumbering of ColumnId or ColumnLinkID.
                _rowDataLong2IntComns = new int[] { ColumnId, ColumnLinkID};
            }
            // Callers share this array, so any change they make to it is seen by every later call
            // on this instance.
            return _rowDataLong2IntComns;
        }

        #endregion
    }
}
