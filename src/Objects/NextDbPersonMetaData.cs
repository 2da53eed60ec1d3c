/*
 * Describes the Person record to the NextDB data layer: fixed column positions, the table schema,
 * the data objects linked to a person, and triggers that fire when a person row is updated. The
 * Column constants are positional indexes into TableData's column list, and the same indexes read
 * values from the trigger rows c.New and c.Old. Link, Triggers and the long-to-int column list are
 * built on first read and then reused. The table, links and triggers are static, so every instance
 * hands out the same objects through its interface members. Each trigger names another data
 * object, a condition over old and new person values, filter criteria, and behaviors that carry a
 * person column through a transform into a destination column.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using System;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Exposes the Person schema through two interfaces whose explicit members only return the
    /// static TableData, Link and Triggers, so instances carry no schema of their own.
    /// </summary>
    public class NextDbPersonMetaData : IDbRecordMetaData, IDbDataObjectMetaData
    {
        /// <summary>
        /// Position of each column in TableData, from 0 to 48; each value must equal the index of
        /// its DbColumn in the NextDbTable constructor below, so a new column is appended there and
        /// given the next number here.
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
        /// <summary>
        /// Birth, death and marriage each get five derived columns in the same order: Sort1, Sort2,
        /// Modifier1, Modifier2, Year.
        /// </summary>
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
        /// The last three columns come after the date groups; PreferredMediaFileCrop at 48 is also
        /// compared as text by the home-person trigger.
        /// </summary>
        public const int ColumnSyncVersion = 46;
        public const int ColumnUID = 47;
        public const int ColumnPreferredMediaFileCrop = 48;
        /// <summary>
        /// Backing store for Link; null until Link is first read.
        /// </summary>
        private static DbLink[] LinkData;
        /// <summary>
        /// Backing store for Triggers; null until Triggers is first read.
        /// </summary>
        private static NextDbTrigger[] _triggers;
        /// <summary>
        /// Instance field, unlike the static caches above, so each metadata instance builds its own
        /// array.
        /// </summary>
        private int[] _rowDataLong2IntComns;

        /// <summary>
        /// Data objects tied to a person. Relationship appears twice, once with 1 and once with 2,
        /// and those are the only entries using LinkRemove.Both; TagLink is the only other entry
        /// with 2 rather than 1.
        /// </summary>
        public static DbLink[] Link { get
            {
                // The if covers only the assignment; the return below runs on every read, so later
                // reads get the same array.
                if (LinkData == null)
                    LinkData = new DbLink[]
                    {
                        new DbLink(NextDbUtil.Task, 1, LinkRemove.DependentOnly),
                        new DbLink(NextDbUtil.ChildRelationship, 1, LinkRemove.DependentOnly),
                        new DbLink(NextDbUtil.Fact, 1, LinkRemove.DependentOnly),
                        new DbLink(NextDbUtil.MediaLink, 1, LinkRemove.DependentOnly),
                        new DbLink(NextDbUtil.Note, 1, LinkRemove.DependentOnly),
                        new DbLink(NextDbUtil.Relationship, 1, LinkRemove.Both),
                        new DbLink(NextDbUtil.Relationship, 2, LinkRemove.Both),
                        new DbLink(NextDbUtil.TagLink, 2, LinkRemove.DependentOnly),
                        new DbLink(NextDbUtil.WebLink, 1, LinkRemove.DependentOnly)
                    };
                    return LinkData;
            }
        }

        /// <summary>
        /// Private; other code reaches it only through IDbRecordMetaData.Triggers.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                // The array is built once and shared by all instances.
                if (_triggers == null)
                    _triggers = new NextDbTrigger[]
                    {
                        new NextDbTrigger // update person preferred picture (row) timestamp.
                        {
                            // Fires on a person update whose PreferredMediaFileID differs between
                            // old and new values. Its filter sets three criteria: column 2 against
                            // the literal TableData.LinkTableID, column 1 against a Current value,
                            // and column 3 against the preferred media file ID read as Old,
                            // meaning the value from before the update.
                            DataObject = NextDbUtil.MediaLink,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPreferredMediaFileID].ToNInt32() != c.Old[ColumnPreferredMediaFileID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    new Tuple<int, object, TriggerDataOption>(2, TableData.LinkTableID, TriggerDataOption.LiteralInt),
                                    new Tuple<int, object, TriggerDataOption>(1, 0, TriggerDataOption.Current),
                                    new Tuple<int, object, TriggerDataOption>(3, ColumnPreferredMediaFileID, TriggerDataOption.Old),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // The transform ignores its inputs and returns
                                    // c.CurrentDateTime, so destination column 7 only receives a
                                    // timestamp.
                                    SourceColumn = ColumnPreferredMediaFileID,
                                    DestinationColumn = 7,
                                    Transform = (c, d) => c.CurrentDateTime
                                }
                            }
                        },
                        new NextDbTrigger // update person preferred picture (row) timestamp.
                        {
                            DataObject = NextDbUtil.MediaLink,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[ColumnPreferredMediaFileID].ToNInt32() != c.Old[ColumnPreferredMediaFileID].ToNInt32(),
                            Filter = new TriggerFilter()
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    new Tuple<int, object, TriggerDataOption>(2, TableData.LinkTableID, TriggerDataOption.LiteralInt),
                                    new Tuple<int, object, TriggerDataOption>(1, 0, TriggerDataOption.Current),
                                    new Tuple<int, object, TriggerDataOption>(3, ColumnPreferredMediaFileID, TriggerDataOption.New),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // This second trigger repeats the first one's condition, first
                                    // two criteria and behavior. Only its third criterion differs:
                                    // it reads the preferred media file ID as New instead of Old.
                                    // Between them, rows matched through the replaced ID and
                                    // through the new ID both get the timestamp.
                                    SourceColumn = ColumnPreferredMediaFileID,
                                    DestinationColumn = 7,
                                    Transform = (c, d) => c.CurrentDateTime
                                }
                            }
                        },
                        new NextDbTrigger // set home person first image
                        {
                            DataObject = NextDbUtil.Setting,
                            Operation = TriggerOperation.Update,
                            Condition = c => c.New[0].ToInt32() == ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbSettingsManager.HomePerson &&
                                (c.New[ColumnPreferredMediaFileID].ToNInt32() != c.Old[ColumnPreferredMediaFileID].ToNInt32() ||
                                //If crop changed without the image changing.
                                c.New[NextDbPersonMetaData.ColumnPreferredMediaFileCrop]?.ToString() != c.Old[NextDbPersonMetaData.ColumnPreferredMediaFileCrop]?.ToString()),
                            Filter = new TriggerFilter() //Only for Name key rows.
                            {
                                Criteria = new Tuple<int, object, TriggerDataOption>[]
                                {
                                    new Tuple<int, object, TriggerDataOption>(1, "HomePersonPicture", TriggerDataOption.LiteralObject),
                                }
                            },
                            Behaviors = new TriggerBehavior[]
                            {
                                new TriggerBehavior()
                                {
                                    // Targets the setting row whose column 1 is
                                    // "HomePersonPicture". It fires only when the changed person's
                                    // ID (New[0]) equals the settings' HomePerson and either the
                                    // media file ID or the crop text changed. Crops compare
                                    // through ?.ToString(), so null against a value counts as a
                                    // change and null against null does not. The string returned
                                    // below is written to destination column 2.
                                    SourceColumn = ColumnPreferredMediaFileID,
                                    DestinationColumn = 2,
                                    Transform = (c, d) =>
                                    {
                                        // With no preferred picture, the setting is stored as an
                                        // empty string rather than null.
                                        if (c.New[ColumnPreferredMediaFileID] == null)
                                            return "";
                                        else
                                        {
                                            var mediaFileID = c.New[ColumnPreferredMediaFileID].ToInt32();
                                            // The person is read back through the person manager
                                            // to get its PreferredMediaFileCrop, and the media
                                            // file is read by the new preferred ID.
                                            var dbPerson = ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbPersonManager
                                                .Get(c.New[0].ToInt32());
                                            var dbMediaFile = ((IDbManagersProvider)c.DataObject.DbDataManager.NextDB).DbMediaFileManager.Get(mediaFileID);
                                            // A preferred ID that no longer resolves to a media
                                            // file also yields an empty string.
                                            if (dbMediaFile == null)
                                                return "";
                                            // The branches below may leave this null; the fallback
                                            // after them covers that.
                                            System.Drawing.Image thumbnail = null;

                                            // With a crop, a fresh thumbnail is cut from the file
                                            // using that rectangle. The as cast yields null if the
                                            // stored crop is not a CropRect. Without a crop, the
                                            // media file's stored Thumbnail is used.
                                            if (dbPerson.PreferredMediaFileCrop != null)
                                            {
                                                TaldaTor.Shared.CropRect cropRect =
                                                    dbPerson.PreferredMediaFileCrop as TaldaTor.Shared.CropRect;
                                                thumbnail = VELBELIO.Shared.ImageUtils.CreateThumbnail(dbMediaFile.FileName, cropRect) as System.Drawing.Image;
                                            }
                                            else
                                            {
                                                thumbnail = dbMediaFile != null ? dbMediaFile.Thumbnail : null;
                                            }

                                            // If either branch produced no image, an uncropped
                                            // thumbnail is made from the file as a last resort.
                                            if (thumbnail == null)
                                                thumbnail = VELBELIO.Shared.ImageUtils.CreateThumbnail(dbMediaFile.FileName) as System.Drawing.Image;
                                            
                                            // The image is turned into a Base64 string so it fits
                                            // the text value of the setting row.
                                            var result = VELBELIO.Shared.ImageUtils.GetBase64Image(thumbnail);

                                            return result;
                                        }
                                    }
                                }
                            }
                        }
                    };
                // On later reads this returns the cached array without rebuilding it.
                return _triggers;
            }
        }

        /// <summary>
        /// The constructor takes the names "Person" and "People", then the columns in the exact
        /// order of the Column constants. ID and UID are the only columns set to reject DB nulls.
        /// Sex is limited to 10, the date texts to 255 and the place texts to 1001; columns given
        /// only a type use the DbColumn defaults. The ID, GUID, Private, Sex, date and place text
        /// columns are marked LoadType.Lazy. Triggers reads TableData.LinkTableID, but only on
        /// first access, after static initialization has set this field.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable(
            "Person", "People",
            new DbColumn("ID", ColumnType.INTEGER, 0, IndexType.Native, LoadType.Lazy) { AllowDBNull = false },
            new DbColumn("PersonGUID", ColumnType.GUID, 0, IndexType.None, LoadType.Lazy),
            new DbColumn("Private", ColumnType.BOOLEAN, 0, IndexType.None, LoadType.Lazy),
            new DbColumn("NameFactID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("Sex", ColumnType.STRING, 10, IndexType.None, LoadType.Lazy),
            new DbColumn("SexFactID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("BirthDate", ColumnType.STRING, 255, IndexType.None, LoadType.Lazy),
            new DbColumn("BirthPlace", ColumnType.STRING, 1001, IndexType.None, LoadType.Lazy),
            new DbColumn("BirthPlaceID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("BirthFactID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("DeathDate", ColumnType.STRING, 255, IndexType.None, LoadType.Lazy),
            new DbColumn("DeathPlace", ColumnType.STRING, 1001, IndexType.None, LoadType.Lazy),
            new DbColumn("DeathPlaceID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("DeathFactID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("MarriageDate", ColumnType.STRING, 255, IndexType.None, LoadType.Lazy),
            new DbColumn("MarriagePlace", ColumnType.STRING, 1001, IndexType.None, LoadType.Lazy),
            new DbColumn("MarriagePlaceID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("MarriageFactID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("PreferredRelID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("PreferredMediaFileID", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("MediaLinkedCounts", ColumnType.INTEGER),
            new DbColumn("LinkedCounts", ColumnType.INTEGER),
            new DbColumn("Sequence", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("CreateDate", ColumnType.DATETIME),
            new DbColumn("UpdateDate", ColumnType.DATETIME, 0, IndexType.Native),
            new DbColumn("Title", ColumnType.STRING, 0, IndexType.Native),
            new DbColumn("GivenName", ColumnType.STRING),
            new DbColumn("FamilyName", ColumnType.STRING),
            new DbColumn("NameSuffix", ColumnType.STRING),
            new DbColumn("FullName", ColumnType.STRING, 0, IndexType.Native),
            new DbColumn("FullNameReversed", ColumnType.STRING, 0, IndexType.Native),
            new DbColumn("BirthDateSort1", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("BirthDateSort2", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("BirthDateModifier1", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("BirthDateModifier2", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("BirthDateYear", ColumnType.INTEGER),
            new DbColumn("DeathDateSort1", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("DeathDateSort2", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("DeathDateModifier1", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("DeathDateModifier2", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("DeathDateYear", ColumnType.INTEGER),
            new DbColumn("MarriageDateSort1", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("MarriageDateSort2", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("MarriageDateModifier1", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("MarriageDateModifier2", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("MarriageDateYear", ColumnType.INTEGER, 0, IndexType.Native),
            new DbColumn("SyncVersion", ColumnType.INTEGER),
            new DbColumn("UID", ColumnType.STRING) { AllowDBNull = false },
            new DbColumn("PreferredMediaFileCrop", ColumnType.STRING)
            );
        /// <summary>
        /// Static access to the same table object that instances return through
        /// IDbDataObjectMetaData.Table.
        /// </summary>
        public static DbTable Table { get { return TableData; } }

        /// <summary>
        /// Shortcut column objects looked up by their constant indexes.
        /// </summary>
        public DbColumn ID => TableData.Columns[ColumnId];
        public DbColumn FullNameReversed => TableData.Columns[ColumnFullNameReversed];

        /// <summary>
        /// Explicit interface members forward to the static data, so every instance reports the
        /// same table, links and triggers.
        /// </summary>
        DbTable IDbDataObjectMetaData.Table { get { return TableData; } }

        DbLink[] IDbDataObjectMetaData.Link
        {
            get
            {
                return Link;
            }
        }

        /// <summary>
        /// The only route by which the private Triggers list leaves this class.
        /// </summary>
        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get
            {
                return Triggers;
            }
        }

        /// <summary>
        /// Returns the indexes of the eleven ID-valued INTEGER columns: the row ID, every FactID
        /// and PlaceID column, PreferredRelID and PreferredMediaFileID. The other INTEGER columns
        /// are left out, including Sequence, the counts, SyncVersion and the date sort, modifier
        /// and year columns.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            // Cached per instance on the first call.
            if (_rowDataLong2IntComns == null)
                _rowDataLong2IntComns = new int[]
                {
                    ColumnId, ColumnNameFactID, ColumnSexFactID, ColumnBirthPlaceID, ColumnBirthFactID, ColumnDeathPlaceID, ColumnDeathFactID,
                    ColumnMarriagePlaceID, ColumnMarriageFactID, ColumnPreferredRelID, ColumnPreferredMediaFileID
                };
            // Every call returns the same array object, so a caller that changes it changes what
            // later calls on this instance return.
            return _rowDataLong2IntComns;
        }
    }
}
