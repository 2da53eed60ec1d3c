/*
 * Describes the Person table for the NextDb data layer, in three parts: a static 47-column table
 * definition whose array positions match the Column* constants, the links from other data objects
 * to a person with what happens to them when the person is removed, and two update triggers on
 * media links. The table, link and trigger arrays are static and shared by every instance. Link
 * and Triggers build their arrays on first access and then keep returning that same array. The
 * explicit interface members forward to these static members, so code that reaches the metadata
 * through an interface gets the same shared objects.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using System;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Holds only metadata. Everything except the long-to-int column list is static, so any two
    /// instances report the same table, links and triggers.
    /// </summary>
    public class NextDbPersonMetaData : IDbRecordMetaData
    {
        #region DB meta

        /// <summary>
        /// Each constant is the zero-based position of its column in the TableData column array,
        /// from 0 for ID to 46 for UID. Inserting, removing or reordering a DbColumn without
        /// renumbering these constants would make every index-based access read the wrong column.
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnGUID = 1;
        public const int ColumnPrivate = 2;
        public const int ColumnNameFactID = 3;
        public const int ColumnSex = 4;
        public const int ColumnSexFactID = 5;
        public const int ColumnBirthDate = 6;
        public const int ColumnBirthPlace = 7;
        public const int ColumnBirthPlaceID = 8;
        public const int ColumnBirthFactID = 9;
        public const int ColumnDeathDate = 10;
        public const int ColumnDeathPlace = 11;
        public const int ColumnDeathPlaceID = 12;
        public const int ColumnDeathFactID = 13;
        public const int ColumnMarriageDate = 14;
        public const int ColumnMarriagePlace = 15;
        public const int ColumnMarriagePlaceID = 16;
        public const int ColumnMarriageFactID = 17;
        public const int ColumnPreferredRelID = 18;
        public const int ColumnPreferredMediaFileID = 19;
        public const int ColumnMediaLinkedCounts = 20;
        public const int ColumnLinkedCounts = 21;
        public const int ColumnSequence = 22;
        public const int ColumnCreateDate = 23;
        public const int ColumnUpdateDate = 24;
        public const int ColumnTitle = 25;
        public const int ColumnGivenName = 26;
        public const int ColumnFamilyName = 27;
        public const int ColumnNameSuffix = 28;
        public const int ColumnFullName = 29;
        public const int ColumnFullNameReversed = 30;
        public const int ColumnBirthDateSort1 = 31;
        public const int ColumnBirthDateSort2 = 32;
        public const int ColumnBirthDateModifier1 = 33;
        public const int ColumnBirthDateModifier2 = 34;
        public const int ColumnBirthDateYear = 35;
        public const int ColumnDeathDateSort1 = 36;
        public const int ColumnDeathDateSort2 = 37;
        public const int ColumnDeathDateModifier1 = 38;
        public const int ColumnDeathDateModifier2 = 39;
        public const int ColumnDeathDateYear = 40;
        public const int ColumnMarriageDateSort1 = 41;
        public const int ColumnMarriageDateSort2 = 42;
        public const int ColumnMarriageDateModifier1 = 43;
        public const int ColumnMarriageDateModifier2 = 44;
        public const int ColumnMarriageDateYear = 45;
        /// <summary>
        /// Last index, so the column array must have exactly 47 entries for the constants and the
        /// array to stay aligned.
        /// </summary>
        public const int ColumnUID = 46;
        /// <summary>
        /// Lengths are given as 10 for Sex, 255 for the date strings and 1001 for the place
        /// strings, and 0 for every other column. Only ID and UID set AllowDBNull to false. The
        /// index flags differ from column to column and don't follow the column type: for example,
        /// Title, FullName and UpdateDate are marked Foreign, while GivenName and BirthDateYear are
        /// not.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable(
                                                "Person", // Name
                                                "People", // Friendly name
                                                new DbColumn[] // Columns
                                                {
                                                    new DbColumn("ID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private) { AllowDBNull = false },
                                                    new DbColumn("PersonGUID", ColumnType.Guid, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("Private", ColumnType.Boolean, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("NameFactID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("Sex", ColumnType.String, 10, IndexType.None, LoadType.Private),
                                                    new DbColumn("SexFactID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("BirthDate", ColumnType.String, 255, IndexType.None, LoadType.Private),
                                                    new DbColumn("BirthPlace", ColumnType.String, 1001, IndexType.None, LoadType.Private),
                                                    new DbColumn("BirthPlaceID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("BirthFactID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("DeathDate", ColumnType.String, 255, IndexType.None, LoadType.Private),
                                                    new DbColumn("DeathPlace", ColumnType.String, 1001, IndexType.None, LoadType.Private),
                                                    new DbColumn("DeathPlaceID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("DeathFactID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("MarriageDate", ColumnType.String, 255, IndexType.None, LoadType.Private),
                                                    new DbColumn("MarriagePlace", ColumnType.String, 1001, IndexType.None, LoadType.Private),
                                                    new DbColumn("MarriagePlaceID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("MarriageFactID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("PreferredRelID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("PreferredMediaFileID", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("MediaLinkedCounts", ColumnType.Id, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("LinkedCounts", ColumnType.Id, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("Sequence", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("Title", ColumnType.String, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("GivenName", ColumnType.String, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("FamilyName", ColumnType.String, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("NameSuffix", ColumnType.String, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("FullName", ColumnType.String, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("FullNameReversed", ColumnType.String, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("BirthDateSort1", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("BirthDateSort2", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("BirthDateModifier1", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("BirthDateModifier2", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("BirthDateYear", ColumnType.Id, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("DeathDateSort1", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("DeathDateSort2", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("DeathDateModifier1", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("DeathDateModifier2", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("DeathDateYear", ColumnType.Id, 0, IndexType.None, LoadType.Private),
                                                    new DbColumn("MarriageDateSort1", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("MarriageDateSort2", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("MarriageDateModifier1", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("MarriageDateModifier2", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("MarriageDateYear", ColumnType.Id, 0, IndexType.Foreign, LoadType.Private),
                                                    new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Private) { AllowDBNull = false },
                                                 });
        
        /// <summary>
        /// Hands out the shared static instance, so a change made through this reference is seen by
        /// every user of the Person metadata.
        /// </summary>
        public static DbTable Table { get { return TableData; } }

        /// <summary>
        /// Explicit implementation that forwards to the same static table, so interface callers and
        /// static callers see one object.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table => TableData;

        /// <summary>
        /// Stays null until the Link getter first runs. From then on it holds the array that every
        /// later call returns.
        /// </summary>
        private static DbLink[] LinkData = null;
        /// <summary>
        /// Built lazily, not in a field initializer, so the NextDbUtil values are read only when a
        /// caller first asks for the links.
        /// </summary>
        public static DbLink[] Link
        {
          get
          {
            // The null check is the only guard. After the first build the array is reused, and it
            // is never rebuilt.
            if (LinkData == null)
            {
              // Each entry pairs a data object from NextDbUtil with a number and a removal mode.
              // Relationship is listed twice, once with 1 and once with 2, and both entries use
              // Delink. Every other entry uses Cascade. TagLink is the only other entry with 2.
              LinkData = new DbLink[]{

                                        new DbLink(NextDbUtil.Task, 1, LinkRemove.Cascade),
                                        new DbLink(NextDbUtil.ChildRelationship, 1, LinkRemove.Cascade),
                                        new DbLink(NextDbUtil.Fact, 1, LinkRemove.Cascade),
                                        new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.Cascade),
                                        new DbLink(NextDbUtil.Note, 1, LinkRemove.Cascade),
                                        new DbLink(NextDbUtil.Relationship, 1, LinkRemove.Delink),
                                        new DbLink(NextDbUtil.Relationship, 2, LinkRemove.Delink),
                                        new DbLink(NextDbUtil.TagLink, 2, LinkRemove.Cascade),
                                        new DbLink(NextDbUtil.WebLink, 1, LinkRemove.Cascade),
                                     };
            }
            return LinkData;
          }
        }

        /// <summary>
        /// Forwards to the static Link property, so the first interface call also triggers the lazy
        /// build.
        /// </summary>
        DbLink[] IDbDataObjectMetaData.Link => Link;

        /// <summary>
        /// Backing store for Triggers. It is null until first read and then shared by every
        /// instance.
        /// </summary>
        private static NextDbTrigger[] _triggers;
        private static NextDbTrigger[] Triggers
        {
          get
          {
            if (_triggers == null)
            {

              // The two triggers are identical except for the third filter criterion, which reads
              // TriggerDataOption.Old in the first and TriggerDataOption.New in the second.
              // Together they cover the media link matching the value before the update and the
              // one matching the value after it.
              _triggers = new NextDbTrigger[]
                            {
                              new NextDbTrigger()
                              {
                                // The condition compares the column as nullable ints, using C#'s
                                // lifted operators for the comparison. Old 5 and new 9 fire it.
                                // Old null and new 9 also fire it. Old null and new null do not
                                // fire it, and neither do old 5 and new 5. A person update that
                                // leaves the preferred media file unchanged therefore runs neither
                                // trigger.
                                DataObject = NextDbUtil.MediaLink,
                                Operation = TriggerOperation.Update,
                                Condition = (c) => c.New[ColumnPreferredMediaFileID].ToNInt32() != c.Old[ColumnPreferredMediaFileID].ToNInt32(),
                                Filter = new TriggerFilter()
                                {
                                  Criteria = new Tuple<int, int, TriggerDataOption>[]
                                  {
                                    new Tuple<int, int, TriggerDataOption>(2, TableData.LinkTableID, TriggerDataOption.Literal),
                                    new Tuple<int, int, TriggerDataOption>(1, ColumnId, TriggerDataOption.Current),
                                    new Tuple<int, int, TriggerDataOption>(3, ColumnPreferredMediaFileID, TriggerDataOption.Old),
                                  }
                                },
                                Behaviors = new TriggerBehavior[]
                                {
                                  new TriggerBehavior()
                                  {
                                    // The transform ignores both of its arguments' row data and
                                    // returns c.CurrentDateTime. The value written to destination
                                    // column 7 is therefore the context's current time, not the
                                    // media file ID named as the source.
                                    SourceColumn = ColumnPreferredMediaFileID,
                                    DestinationColumn = 7,
                                    Transform = (c, d) => c.CurrentDateTime,
                                  }
                                }
                              },

                              // Trigger on updating the preferred media link on a person.
                              new NextDbTrigger()
                              {
                                DataObject = NextDbUtil.MediaLink,
                                Operation = TriggerOperation.Update,
                                Condition = (c) => c.New[ColumnPreferredMediaFileID].ToNInt32() != c.Old[ColumnPreferredMediaFileID].ToNInt32(),
                                Filter = new TriggerFilter()
                                {
                                  Criteria = new Tuple<int, int, TriggerDataOption>[]
                                  {
                                    new Tuple<int, int, TriggerDataOption>(2, TableData.LinkTableID, TriggerDataOption.Literal),
                                    new Tuple<int, int, TriggerDataOption>(1, ColumnId, TriggerDataOption.Current),
                                    new Tuple<int, int, TriggerDataOption>(3, ColumnPreferredMediaFileID, TriggerDataOption.New),
                                  }
                                },
                                Behaviors = new TriggerBehavior[]
                                {
                                  new TriggerBehavior()
                                  {
                                    // Same behavior as in the first trigger, but this one is
                                    // reached through the filter on the new preferred media file
                                    // value, so both the old and the new media link receive the
                                    // current time.
                                    SourceColumn = ColumnPreferredMediaFileID,
                                    DestinationColumn = 7,
                                    Transform = (c, d) => c.CurrentDateTime,
                                  }
                                }
                              },
                              
                            };
            }
            // Every call returns the same cached array, so changing an entry changes it for all
            // instances.
            return _triggers;
          }
        }

        /// <summary>
        /// Forwards to the private static Triggers property, which makes this interface member the
        /// only route to the triggers from outside the class.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers => Triggers;

        /// <summary>
        /// Per-instance cache, unlike the static link and trigger arrays, so each
        /// NextDbPersonMetaData object builds its own copy on first call.
        /// </summary>
        private int[] _rowDataLong2IntComns;
        /// <summary>
        /// Returns the indexes of the 11 columns listed here: ID and the ID columns from NameFactID
        /// through PreferredMediaFileID, skipping Private and the string and boolean columns in
        /// that range. MediaLinkedCounts, LinkedCounts, Sequence and the date sort, modifier and
        /// year columns are also ColumnType.Id, but they are not in this list.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
          if (_rowDataLong2IntComns == null)
          {
            // The entries use the Column* constants, so renumbering a constant changes this list
            // along with it.
            _rowDataLong2IntComns = new int[]
                                      {
                                        ColumnId,
                                        ColumnNameFactID,
                                        ColumnSexFactID,
                                        ColumnBirthPlaceID,
                                        ColumnBirthFactID,
                                        ColumnDeathPlaceID,
                                        ColumnDeathFactID,
                                        ColumnMarriagePlaceID,
                                        ColumnMarriageFactID,
                                        ColumnPreferredRelID,
                                        ColumnPreferredMediaFileID,
                                    };
          }
          // Repeated calls on one instance return the same array, so a caller that modifies it
          // changes the result for later callers on that instance.
          return _rowDataLong2IntComns;
        }

        #endregion
    }
}
