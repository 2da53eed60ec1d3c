/*
 * Describes the media-file table: its column layout, links and one update trigger on media links.
 * Column indexes match positions in the column array. Links, triggers and the long-to-int column
 * list are built on first use and then reused. The trigger decides, by comparing old and new row
 * values, whether an update should stamp the current time into linked MediaLink rows.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.Utils;


namespace VELBELIO.Data.NextDB.Objects {

	public class NextDbMediaFileMetaData : IDbRecordMetaData {

		/// <summary>
		/// Positions in the column array below, from ID at 0 to UID at 12; the trigger condition
		/// reads old and new rows with these indexes.
		/// </summary>
		public const int ColumnId = 0;
		public const int ColumnFileName = 1;
		public const int ColumnCaption = 2;
		public const int ColumnDescription = 3;
		public const int ColumnFileDate = 4;
		public const int ColumnThumbnail = 5;
		public const int ColumnModifiedTime = 6;
		public const int ColumnGUID = 7;
		public const int ColumnPID = 8;
		public const int ColumnCreateDate = 9;
		public const int ColumnUpdateDate = 10;
		public const int ColumnIsPrivate = 11;
		public const int ColumnUID = 12;

		/// <summary>
		/// Thumbnail is the only BLOB column here and the only lazily loaded one; FileDescription
		/// allows up to 10001 characters.
		/// </summary>
		private static NextDbTable TableData = new NextDbTable("MediaFile", "MediaFiles", new DbColumn[] {
		    new DbColumn("ID", ColumnType.Integer, 0, IndexType.Index, LoadType.Load) { AllowDBNull = false },
		    new DbColumn("FileName", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("FileCaption", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("FileDescription", ColumnType.String, 10001, IndexType.None, LoadType.Load),
		    new DbColumn("FileDate", ColumnType.String, 1001, IndexType.None, LoadType.Load),
		    new DbColumn("Thumbnail", ColumnType.BLOB, 0, IndexType.None, LoadType.Lazyload),
		    new DbColumn("ModifiedTime", ColumnType.DateTime, 0, IndexType.None, LoadType.Load),
		    new DbColumn("GUID", ColumnType.GUID, 0, IndexType.None, LoadType.Load),
		    new DbColumn("PID", ColumnType.String, 250, IndexType.None, LoadType.Load),
		    new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Load),
		    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Index, LoadType.Load),
		    new DbColumn("IsPrivate", ColumnType.Boolean, 0, IndexType.None, LoadType.Load),
		    new DbColumn("UID", ColumnType.String, 0, IndexType.None, LoadType.Load) { AllowDBNull = false }
		});

		private static NextDbTrigger[] _triggers;

		/// <summary>
		/// Deleting a media file deletes its MediaLink and TagLink rows but only unrelates Person
		/// rows.
		/// </summary>
		public static DbLink[] Link {
			get {
				if (LinkData == null) {
					LinkData = new DbLink[] {
						new DbLink(NextDbUtil.MediaLink, 3, LinkRemove.DeleteChild),
						new DbLink(NextDbUtil.Person, 19, LinkRemove.Unrelate),
						new DbLink(NextDbUtil.TagLink, 2, LinkRemove.DeleteChild)
					};
				}
				return LinkData;
			}
		}

		private static DbLink[] LinkData;

		/// <summary>
		/// Built once on first access. The single trigger targets MediaLink objects, and its
		/// filter's only criterion pairs column 3 with this table's ID, using current values.
		/// </summary>
		private static NextDbTrigger[] Triggers {
			get {
				if (_triggers == null) {
					_triggers = new NextDbTrigger[] {
						new NextDbTrigger {
							DataObject = NextDbUtil.MediaLink,
							Filter = new TriggerFilter {
								Criteria = new Tuple<int, int, TriggerDataOption>[] {
									new Tuple<int, int, TriggerDataOption>(3, ColumnId, TriggerDataOption.Current)
								}
							},
						    Condition = (c) =>
						    {
						        // A change to caption or description always fires the trigger; if
						        // both are unchanged, only a change in IsPrivate can fire it.
						        // Strings compare by value, and two nulls count as equal.
						        if (((string)c.Old[ColumnCaption] == (string)c.New[ColumnCaption]) && ((string)c.Old[ColumnDescription] == (string)c.New[ColumnDescription])) {
						            bool? nBool = BooleanUnboxing.ToNBool(c.Old[ColumnIsPrivate]);
						            bool? nBool2 = BooleanUnboxing.ToNBool(c.New[ColumnIsPrivate]);
						            // Nullness is compared as well as value, so old null with new
						            // false fires: both defaults are false, but only one side is
						            // null.
						            return ((nBool.GetValueOrDefault() != nBool2.GetValueOrDefault()) || (nBool == null) != (nBool2 == null));
						        }
						        return true;
						    },
						    Behaviors = new TriggerBehavior[] {
								new TriggerBehavior {
									// When the trigger fires on update, the transform ignores the
									// source value and writes the trigger context's current
									// date-time to destination column 7.
									SourceColumn = ColumnId,
									DestinationColumn = 7,
									Transform = (c, d) => c.CurrentDateTime
								}
							},
							Operation = TriggerOperation.Update
						}
					};
				}
				return _triggers;
			}
		}

		public static DbTable Table {
			get { return TableData; }
		}

		DbTable IDbDataObjectMetaData.Table {
			get { return TableData; }
		}

		DbLink[] IDbDataObjectMetaData.Link {
			get { return Link; }
		}

		NextDbTrigger[] IDbRecordMetaData.Triggers {
			get { return Triggers; }
		}

		private int[] _rowDataLong2IntComns;

		/// <summary>
		/// Only ID needs long-to-int conversion for media files; the array is cached per metadata
		/// instance.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns() {
			if (_rowDataLong2IntComns == null) {
				_rowDataLong2IntComns = new int[] {ColumnId};
			}
			return _rowDataLong2IntComns;
		}
	}
}
