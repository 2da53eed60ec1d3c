/*
 * Describes the media file record to the NextDB layer. It defines an ordered column schema whose
 * positions the Column* constants mirror, the links other data objects hold to a media file's ID
 * with their removal rules, and two update triggers. One trigger stamps the current time on media
 * links when a file's caption, description or privacy changes. The other rewrites a setting row
 * with a Base64 image when the home person's preferred file gets a new thumbnail. The schema,
 * links and triggers are static and shared by every instance.
 */
#region Using

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using System;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
	public class NextDbMediaFileMetaData : IDbRecordMetaData
	{
		#region SQL

		/// <summary>
		/// Each constant is a position in the TableData array below, and triggers index Old and New
		/// row values with it, so reordering columns means renumbering these to match; for example
		/// index 12 is the column named WID and index 17 is Thumbnail.
		/// </summary>
		public const int ColumnId					= 0;
		public const int ColumnFileName				= 1;
		public const int ColumnCaption				= 2;
		public const int ColumnDescription			= 3;
		public const int ColumnFileDate				= 4;
		public const int ColumnModifiedTime			= 5;
		public const int ColumnGUID					= 6;
		public const int ColumnPID					= 7;
		public const int ColumnCreateDate			= 8;
		public const int ColumnUpdateDate			= 9;
		public const int ColumnIsPrivate			= 10;
		public const int ColumnSyncVersion			= 11;
		public const int ColumnWatermarkId			= 12;
		public const int ColumnUID					= 13;
		public const int ColumnFileHash				= 14;
		public const int ColumnParentID				= 15;
		public const int ColumnFileType				= 16;
		public const int ColumnThumbnail			= 17;

		/// <summary>
		/// Column order here defines the indexes above. ID is the primary key, FileName, UID and
		/// ParentID are non-nullable, UpdateDate is the only other indexed column, and Thumbnail is
		/// the only LazyLoad column.
		/// </summary>
		private static NextDbTable TableData = new NextDbTable("MediaFile", "MediaFiles", new DbColumn[] {
			new DbColumn("ID", ColumnType.Integer, 0, IndexType.PrimaryKey, LoadType.Auto) { AllowDBNull = false },
			new DbColumn("FileName", ColumnType.Text, 1001, IndexType.None, LoadType.Auto) { AllowDBNull = false },
			new DbColumn("FileCaption", ColumnType.Text, 1001, IndexType.None, LoadType.Auto),
			new DbColumn("FileDescription", ColumnType.Text, 10001, IndexType.None, LoadType.Auto),
			new DbColumn("FileDate", ColumnType.Text, 1001, IndexType.None, LoadType.Auto),
			new DbColumn("ModifiedTime", ColumnType.DateTime, 0, IndexType.None, LoadType.Auto),
			new DbColumn("GUID", ColumnType.Binary, 0, IndexType.None, LoadType.Auto),
			new DbColumn("PID", ColumnType.Text, 250, IndexType.None, LoadType.Auto),
			new DbColumn("CreateDate", ColumnType.DateTime, 0, IndexType.None, LoadType.Auto),
			new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.Index, LoadType.Auto),
			new DbColumn("IsPrivate", ColumnType.Boolean, 0, IndexType.None, LoadType.Auto),
			new DbColumn("SyncVersion", ColumnType.Integer, 0, IndexType.None, LoadType.Auto),
			new DbColumn("WID", ColumnType.Integer, 0, IndexType.None, LoadType.Auto),
			new DbColumn("UID", ColumnType.Text, 0, IndexType.None, LoadType.Auto) { AllowDBNull = false },
			new DbColumn("FileHash", ColumnType.Text, 1001, IndexType.None, LoadType.Auto),
			new DbColumn("ParentID", ColumnType.Integer, 0, IndexType.None, LoadType.Auto) { AllowDBNull = false },
			new DbColumn("Type", ColumnType.Integer, 0, IndexType.None, LoadType.Auto),
            new DbColumn("Thumbnail", ColumnType.NBinary, 0, IndexType.None, LoadType.LazyLoad),
		});


		public static DbTable Table
		{
			get { return TableData; }
		}
		
		#endregion

		#region IDbMultiLinkMetaData implement
		private static DbLink[] LinkData;

		/// <summary>
		/// Built on first read and then reused. Each entry names a data object that refers to a
		/// media file, the column in it holding the file's ID (a bare 1 for the original-file
		/// object) and a removal rule. Person rows pointing here through their preferred media file
		/// column are marked SetNULL, and the other four are marked Cascade.
		/// </summary>
		public static DbLink[] Link
		{
			get
			{
				if (LinkData == null)
				{
					LinkData = new DbLink[] { 
						new DbLink(NextDbUtil.MediaFileOriginal, 1, LinkRemove.Cascade),
						new DbLink(NextDbUtil.MediaLink, NextDbMediaLinkMetaData.ColumnMediaFileID, LinkRemove.Cascade),
						new DbLink(NextDbUtil.Person, NextDbPersonMetaData.ColumnPreferredMediaFileID, LinkRemove.SetNULL),
						new DbLink(NextDbUtil.TagLink, NextDbTagLinkMetaData.ColumnLinkID, LinkRemove.Cascade),
                        new DbLink(NextDbUtil.AWNode, NextDbAWNodeMetaData.ColumnMediaFileID, LinkRemove.Cascade)
						};
				}

				return LinkData;
			}
		}
		#endregion

		#region IDbTrigger Triggers
		private static NextDbTrigger[] _triggers;
		private static NextDbTrigger[] Triggers
		{
			get
			{
				if (_triggers == null)
				{
					// The first trigger fires on a media file update when caption or description
					// differ as strings, or IsPrivate differs as a nullable bool, so null to false
					// counts. It selects MediaLink rows whose media-file column equals the current
					// row's ID and writes CurrentDateTime into their column 7; editing file 12's
					// caption touches every MediaLink with media-file ID 12.
					_triggers = new NextDbTrigger[] {
						new NextDbTrigger {
							DataObject = NextDbUtil.MediaLink,
							Condition = (c) => (string)c.Old[ColumnCaption] != (string)c.New[ColumnCaption]
							|| (string)c.Old[ColumnDescription] != (string)c.New[ColumnDescription]
							|| BooleanUnboxing.ToNBool(c.Old[ColumnIsPrivate]) != BooleanUnboxing.ToNBool(c.New[ColumnIsPrivate]),
							Operation = TriggerOperation.Update,
							Filter = new TriggerFilter {
								Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbMediaLinkMetaData.ColumnMediaFileID, ColumnId, TriggerDataOption.Current) }
							},
							Behaviors = new []{ new TriggerBehavior{ SourceColumn = ColumnId, DestinationColumn = 7, Transform = (c, d) => c.CurrentDateTime}},
						},

						new NextDbTrigger {
							DataObject = NextDbUtil.Setting,
							Condition = (c) => (byte[])c.Old[ColumnThumbnail] != (byte[])c.New[ColumnThumbnail]
												&& !BooleanUnboxing.ToBool(c.New[ColumnIsPrivate])
                                                && IntegralUnboxing.ToInt32(c.New[ColumnId]) == c.DataObject.DbDataManager.NextDB.DbPersonManager.Get(c.DataObject.DbDataManager.NextDB.DbSettingsManager.HomePerson)?.PreferredMediaFileId,
							Operation = TriggerOperation.Update,
							Filter = new TriggerFilter {
								Criteria = new []{ new Tuple<int, object, TriggerDataOption>(NextDbSettingMetaData.ColumnName, "HomePersonPicture", TriggerDataOption.LiteralObject) }
							},
							Behaviors = new []{ new TriggerBehavior{ SourceColumn = ColumnId, DestinationColumn = NextDbSettingMetaData.ColumnValue, Transform = (c, d) => {
                                    // The second trigger fires only when the Thumbnail arrays
                                    // differ by reference (!= on byte[] does not compare
                                    // contents), the new row is not private, and its ID equals the
                                    // home person's preferred media file ID, which is null, so
                                    // never equal, when no home person is found. This body's
                                    // result becomes the Value of the Setting row named
                                    // HomePersonPicture, and it is empty for any source that is
                                    // not an IDbMediaFile.
                                    try
                                    {
                                        if (c.DataObject is VELBELIO.Data.DB.IDbMediaFile)
                                        {
                                            var homePerson = c.DataObject.DbDataManager.NextDB.DbPersonManager.Get(c.DataObject.DbDataManager.NextDB.DbSettingsManager.HomePerson);
                                            // With no crop or no home person, the new thumbnail
                                            // bytes are wrapped in a MemoryStream, or null when
                                            // they are null or zero-length; with a crop, the
                                            // stream comes from GetHomePersonThumbnailStream for
                                            // that person's ID.
                                            var homePersonPicture = (homePerson?.PreferredMediaFileCrop == null) ?
                                                 c.New[ColumnThumbnail] as byte[] == null || (c.New[ColumnThumbnail] as byte[]).Length == 0 ? null : new System.IO.MemoryStream((byte[])c.New[ColumnThumbnail]) :
                                                VELBELIO.Shared.ImageUtils.GetHomePersonThumbnailStream(homePerson.ID);
                                            
                                            // A missing image leaves the setting as the empty
                                            // string rather than failing.
                                            if (homePersonPicture == null) return string.Empty;
 
                                            using (var fs = homePersonPicture)
                                            {
                                                // The Bitmap and its stream are both disposed once
                                                // the Base64 text is produced.
                                                using (var bmp = new System.Drawing.Bitmap(fs))
                                                {
                                                    return VELBELIO.Shared.ImageUtils.GetBase64Image(bmp, false);
                                                }
                                            }
                                        }

                                        return string.Empty;
                                    }
                                    catch (Exception)
                                    {}

                                    // Any exception from the lookups, the stream or image decoding
                                    // is swallowed and the empty string is written instead.
                                    return string.Empty;}
                                } }
						},


					};
				}
				return _triggers;
			}
		}
		#endregion

		#region Compatibility - Trigger conversion

		private int[] _rowDataLong2IntComns;

		/// <summary>
		/// Returns the column indexes listed for trigger conversion compatibility, here only ID;
		/// the array is built once per instance and reused.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				_rowDataLong2IntComns = new[]
				{
					ColumnId
				};
			}

			return _rowDataLong2IntComns;
		}

		#endregion

		/// <summary>
		/// The explicit interface members return the static data, so all instances share one table,
		/// link list and trigger set.
		/// </summary>
		DbTable IDbDataObjectMetaData.Table
		{
			get { return TableData; }
		}

		DbLink[] IDbDataObjectMetaData.Link
		{
			get { return Link; }
		}

		NextDbTrigger[] IDbRecordMetaData.Triggers
		{
			get { return Triggers; }
		}
	}
}
