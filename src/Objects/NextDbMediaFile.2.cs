#region Using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;
#endregion

namespace VELBELIO.Data.NextDB.Objects
{
	#region NextDbMediaFile
	/// <summary>
	/// Summary description for NextDbMediaFile.
	/// </summary>
	public class NextDbMediaFile : NextDbRecord, IDbMediaFile
	{
		#region Data members

		/// <summary>
		/// FileName column title
		/// </summary>
		public const string ColumnTitleFileName = "FileName";

		/// <summary>
		/// Caption column title
		/// </summary>
		public const string ColumnTitleCaption = "FileCaption";

		/// <summary>
		/// Description column title
		/// </summary>
		public const string ColumnTitleDescription = "FileDescription";

		/// <summary>
		/// FileDate column title
		/// </summary>
		public const string ColumnTitleFileDate = "FileDate";

		/// <summary>
		/// Thumb column title
		/// </summary>
		public const string ColumnTitleThumbnail = "Thumbnail";

		/// <summary>
		/// ModifiedTime column title
		/// </summary>
		public const string ColumnTitleModifiedTime = "ModifiedTime";

		/// <summary>
		/// GUID column title
		/// </summary>
		public const string ColumnTitleGUID = "GUID";

		/// <summary>
		/// PID column title
		/// </summary>
		public const string ColumnTitlePID = "PID";

		/// <summary>
		/// CreateDate column title
		/// </summary>
		public const string ColumnTitleCreateDate = "CreateDate";

		/// <summary>
		/// UpdateDate column title
		/// </summary>
		public const string ColumnTitleUpdateDate = "UpdateDate";

		/// <summary>
		/// IsPrivate column title
		/// </summary>
		public const string ColumnTitleIsPrivate = "IsPrivate";

		/// <summary>
		/// UID column title
		/// </summary> 
		public const string ColumnTitleUID = "UID"; 

		/// <summary>
		/// Indicates whether the thumbnail has been updated since the record was loaded.
		/// </summary>
		private bool _thumbnailModified = false;
		/// <summary>
		/// Manager of this object
		/// </summary>
		private IDbMediaFileManager _manager;
		/// <summary>
		/// Size of the cached thumbnail.
		/// </summary>
		private Size _szThumbnail = new Size(-1, -1);
		/// <summary>
		/// The cached thumbnail.
		/// </summary>
		private Image _cachedThumbnail;
		/// <summary>
		/// Was this object disposed.
		/// </summary>
		private bool _disposed = false;
		/// <summary>
		/// Caption lock 
		/// </summary>
		private readonly object _captionLock = new object();
		/// <summary>
		/// NextDbMediaFile MetaData (Singleton)
		/// </summary>
		public static NextDbMediaFileMetaData MetaData = new NextDbMediaFileMetaData();

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the NextDbMediaFile class.
		/// </summary>
		/// <param name="dataObj"></param>
		/// <param name="manager"></param>
		public NextDbMediaFile(IDataObject dataObj, IDbMediaFileManager manager) : base(dataObj)
		{
			_manager = manager;

			// We cannot copy the overriden the CreateDate and UpdateDate 
			// properties of the IDbDataRow (from the IDataObject)
			// because fields are not initialized yet.
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Returns the generic table type information for the NextDbMediaFile class
		/// </summary>
		/// <returns></returns>
		protected override IDbRecordMetaData GetMetaData()
		{
			return MetaData;
		}

		/// <summary>
		/// Object manager
		/// </summary>
		public override IDbDataManager DbDataManager
		{
			get { return _manager; }
		}

		/// <summary>
		/// Get the delta between two arrays of column values.
		/// Ignores thumbnail field if _thumbnailModified
		/// == false. This allows us to not delete existing
		/// thumbnails when save record.
		/// </summary>
		/// <param name="x">array if x field values.</param>
		/// <param name="y">Array of y field values.</param>
		/// <param name="deltaX">Array X of delta values.</param>
		/// <param name="deltaY">Array Y of delta values.</param>
		/// <returns>True, if the arrays are different.</returns>
		internal override bool GetDelta(object[] x, object[] y, out object[] deltaX, out object[] deltaY)
		{
			// The arrays are cloned so that blanking the thumbnail slot does not change the
			// caller's arrays.
			object[] x1 = (object[])x.Clone();
			object[] y1 = (object[])y.Clone();
			if (!_thumbnailModified)
			{
				// If the thumbnail was not set since the last save, both sides are blanked to
				// DBNull. The thumbnail column then never shows up in the delta, and the stored
				// blob is not overwritten.
				x1[(int)NextDbMediaFileMetaData.EnumColumn.Thumbnail] = y1[(int)NextDbMediaFileMetaData.EnumColumn.Thumbnail] = DBNull.Value;
			}
			return base.GetDelta(x1, y1, out deltaX, out deltaY);
		}

		/// <summary>
		/// Get/Set the datetime when this object/row was created.
		/// </summary>
		public override DateTime CreateDate
		{
			get
			{
				return (DateTime) DataObject.Fields[ColumnTitleCreateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleCreateDate] = value;
			}
		}

		/// <summary>
		/// Get/Set the date & time when the object/row was last updated.
		/// </summary>
		public override DateTime UpdateDate
		{
			get
			{
				return (DateTime) DataObject.Fields[ColumnTitleUpdateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleUpdateDate] = value;
			}
		}

		#endregion

		#region IDbMediaFile

		Guid IDbMediaFile.Guid
		{
			get { return GuidUnboxing.Convert(DataObject.Fields[ColumnTitleGUID]); }
			set { DataObject.Fields[NextDbMediaFile.ColumnTitleGUID] = value; }
		}

		/// <summary>
		/// Gets/Sets the file name
		/// </summary>
		string IDbMediaFile.FileName
		{
			get
			{
				var fileName = (string)DataObject.Fields[ColumnTitleFileName] ?? string.Empty;
				// A stored name beginning with "~\" is relative to the media directory. For
				// example, "~\photos\a.jpg" with MediaDirectory "C:\Media" returns "C:\Media\"
				// plus the validated "photos\a.jpg".
				if (fileName.IndexOf("~\\").Equals(0))
				{
					fileName = FileUtils.GetValidatedFilePath(fileName.Substring(2));
					return _manager.NextDB.MediaDirectory + @"\" + fileName;
				}
				try
				{
					// Rooted paths are returned unchanged. In .NET Framework, Path.IsPathRooted
					// throws ArgumentException for invalid path characters, and such names are
					// then validated the same way as relative ones.
					if (!Path.IsPathRooted(fileName))
					{
						fileName = FileUtils.GetValidatedFilePath(fileName);
					}
				}
				catch(ArgumentException)
				{
					fileName = FileUtils.GetValidatedFilePath(fileName);
				}
				return fileName;
			}
			set
			{
				string fileName = value ?? string.Empty;
				// A path inside the media directory is stored in "~\" form. For example,
				// "C:\Media\a.jpg" is stored as "~\a.jpg". The prefix match is case-sensitive, and
				// names that already start with "~" are left as they are.
				if (!fileName.StartsWith("~") && fileName.IndexOf(_manager.NextDB.MediaDirectory + @"\") == 0)
				{
					fileName = @"~\" + fileName.Substring(_manager.NextDB.MediaDirectory.Length + 1);
				}
				DataObject.Fields[NextDbMediaFile.ColumnTitleFileName] = fileName;
			}
		}

		/// <summary>
		/// Gets/Sets the caption.
		/// </summary>
		string IDbMediaFile.Caption
		{
			get
			{
				return (string)DataObject.Fields[ColumnTitleCaption] ?? string.Empty;
			}
			set
			{
				// Only the caption write takes the lock.
				lock (_captionLock)
				{
					DataObject.Fields[ColumnTitleCaption] = value ?? string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the media file description.
		/// </summary>
		string IDbMediaFile.Description
		{
			get
			{
				return (string)DataObject.Fields[ColumnTitleDescription] ?? string.Empty;
			}
			set
			{
				DataObject.Fields[ColumnTitleDescription] = value ?? string.Empty;
			}
		}

		/// <summary>
		/// Gets/Sets the media file date
		/// </summary>
		string IDbMediaFile.FileDate
		{
			get
			{
				return (string)DataObject.Fields[ColumnTitleFileDate] ?? string.Empty;
			}
			set
			{
				DataObject.Fields[ColumnTitleFileDate] = value ?? string.Empty;
			}
		}

		Image IDbMediaFile.Thumbnail
		{
			get
			{
				// Once a thumbnail is cached, it is returned without reading the column again. The
				// setter replaces the cache.
				if (_cachedThumbnail != null)
				{
					return _cachedThumbnail;
				}

				try
				{
					// Get the data blob and make an image thumbnail from it
					byte[] data = GetData<byte[]>((int) NextDbMediaFileMetaData.EnumColumn.Thumbnail);

					if (data != null && data.Length > 0)
					{
						// The stream is left open because a Bitmap built from a stream needs that
						// stream for the image's lifetime.
						MemoryStream ms = new MemoryStream(data);
						_cachedThumbnail = new Bitmap(ms);
						// _szThumbnail stays at -1 until a thumbnail larger than 1x1 has been read
						// or set. After that, a stored blob of a different width or height is
						// rebuilt from the media file. On the first read, no rebuild happens.
						if (_szThumbnail.Width > 1 && _cachedThumbnail.Width != _szThumbnail.Width)
						{
							_cachedThumbnail = ImageUtils.CreateThumbnail(((IDbMediaFile) this).FileName);
						}
						else if (_szThumbnail.Height > 1 && _cachedThumbnail.Height != _szThumbnail.Height)
						{
							_cachedThumbnail = ImageUtils.CreateThumbnail(((IDbMediaFile) this).FileName);
						}
					}
				}
				catch
				{
					// userconfig db maybe has not been opened yet
					return null;
				}

				// Only an image larger than 1x1 pixel records its size and is returned. Anything
				// smaller returns null.
				if (_cachedThumbnail != null && _cachedThumbnail.Width > 1 && _cachedThumbnail.Height > 1)
				{
					_szThumbnail = new Size(_cachedThumbnail.Width, _cachedThumbnail.Height);
					return _cachedThumbnail;
				}

				return null;
			}
			set
			{
				// Save out the new thumbnail
				byte[] b = ImageUtils.SaveThumbnail(value as Bitmap);
				_cachedThumbnail = value;
				SetData((int)NextDbMediaFileMetaData.EnumColumn.Thumbnail, b);

				// The modified time is taken from the file on disk, and only when that file
				// exists.
				if (((IDbMediaFile)this).FileName != null && File.Exists(((IDbMediaFile)this).FileName))
				{
					DateTime lastWriteTime = File.GetLastWriteTimeUtc(((IDbMediaFile)this).FileName);

					// Limit the last write date to a max of Dec. 31, 2037 (bug 20005370) and 
					// and min of Jan 01, 1970 to avoid error in Android
					DateTime maxDate = new DateTime(2037, 12, 31); // max time in future
					// The write time is clamped to this range. For example, a file stamped in 2040
					// stores 2037-12-31, and one stamped in 1601 stores 1970-01-01.
					DateTime minDate = new DateTime(1970, 1, 1); // min UTC time

					if (lastWriteTime > maxDate)
					{
						lastWriteTime = maxDate;
					}

					if (lastWriteTime < minDate)
					{
						lastWriteTime = minDate;
					}

					// The field is written only when the value differs, so an unchanged file
					// leaves the column as it was.
					if (((IDbMediaFile)this).FileModifiedTime != lastWriteTime)
					{
						((IDbMediaFile)this).FileModifiedTime = lastWriteTime;
					}
				}

				// Set/update the size of the thumbnail
				if (value != null && value.Width > 1 && value.Height > 1)
				{
					_szThumbnail = new Size(value.Width, value.Height);
				}
				else
				{
					// A size of -1 means unknown, so the getter will not rebuild from the file.
					_szThumbnail = new Size(-1, -1);
				}

				// This makes GetDelta include the thumbnail column in the next save.
				_thumbnailModified = true;
			}
		}

		/// <summary>saves the data but does not update the timestamp.</summary>
		/// <returns>true if saved (backwards-compatibility)</returns>
		public override bool SaveWithoutTimeStamp()
		{
			bool save = base.SaveWithoutTimeStamp();
			// The flag is cleared after saving, so later saves leave the blob alone until the
			// thumbnail is set again.
			_thumbnailModified = false;
			return save;
		}

		/// <summary>sets the data and updates the timestamp.</summary>
		/// <returns>true if saved  (backwards compatibility)</returns>
		public override bool Save()
		{
			// JIRA VELBELIO-9707. Thumbnails in databases with insufficient image data were being copied/imported.
			byte[] thumb = GetData<byte[]>((int)NextDbMediaFileMetaData.EnumColumn.Thumbnail);
			// A stored blob that cannot be decoded as a Bitmap is cleared to null. The flag is
			// raised so that the cleared column is actually written by base.Save.
			if (thumb != null)
			{
				try
				{
					// ReSharper disable once UnusedVariable
					var bm = new Bitmap(new MemoryStream(thumb));
				}
				catch (Exception)
				{
					SetData((int)NextDbMediaFileMetaData.EnumColumn.Thumbnail, null);
					_thumbnailModified = true;
				}
			}
			bool save = base.Save();
			// This reset happens after base.Save, because GetDelta reads the flag during the save.
			_thumbnailModified = false;
			return save;
		}

		DateTime IDbMediaFile.FileModifiedTime
		{
			// This is an unboxing cast, so it throws if the column is null or DBNull.
			get { return (DateTime)DataObject.Fields[ColumnTitleModifiedTime]; }
			set { DataObject.Fields[ColumnTitleModifiedTime] = value; }
		}

		/// <summary>Get/Set the PID column.</summary>
		string IDbMediaFile.PID
		{
			get
			{
				return (string)DataObject.Fields[NextDbMediaFile.ColumnTitlePID] ?? string.Empty;
			}
			set
			{
				DataObject.Fields[NextDbMediaFile.ColumnTitlePID] = value ?? string.Empty;
			}
		}

		bool IDbMediaFile.IsPrivate
		{
			// ToBool converts the stored value, unlike the note's Private property, which unboxes
			// directly.
			get { return DataObject.Fields[NextDbMediaFile.ColumnTitleIsPrivate].ToBool(); }
			set { DataObject.Fields[NextDbMediaFile.ColumnTitleIsPrivate] = value; }
		}

		/// <summary>
		/// Is the media file valid and refering to an existing file?
		/// </summary>
		bool IDbMediaFile.IsValid
		{
			get { return true; }
		}

		/// <summary>
		/// Creates a new empty Note
		/// </summary>
		/// <returns>An empty IDbNote</returns>
		IDbNote IDbMediaFile.CreateNote()
		{
			return ((IDbManagersProvider)_manager.NextDB).DbNoteManager.CreateNote(this);
		}

		/// <summary>
		/// Removes a the given note connected to the current media file.
		/// </summary>
		/// <param name="note"></param>
		/// <returns>True if the note was deleted in the database</returns>
		bool IDbMediaFile.Remove(IDbNote note)
		{
			return ((IDbManagersProvider)_manager.NextDB).DbNoteManager.RemoveObject(note);
		}

		/// <summary>
		/// Returns a collection of IDbNotes linked to the current media file.
		/// </summary>
		IList<IDbNote> IDbMediaFile.Notes
		{
			get
			{
				return ((IDbManagersProvider)_manager.NextDB).DbNoteManager.GetNotes(this);
			}
		}

		/// <summary>
		/// Gets the Facts associated with this MediaFile
		/// </summary>
		IList<IDbFact> IDbMediaFile.AssociatedFacts
		{
			get { return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedFacts(this); }
		}
		/// <summary>
		/// Gets the People associated with this MediaFile
		/// </summary>
		IList<IDbPerson> IDbMediaFile.AssociatedPeople
		{
			get { return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedPeople(this); }
		}
		/// <summary>
		/// Gets the People and spouses associated with this MediaFile
		/// </summary>
		IList<IDbPerson> IDbMediaFile.AllAssociatedPeople
		{
			get { return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAllAssociatedPeople(this); }
		}
		/// <summary>
		/// Gets the Places associated with this MediaFile
		/// </summary>
		IList<IDbPlace> IDbMediaFile.AssociatedPlaces
		{
			get { return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedPlaces(this); }
		}
		/// <summary>
		/// Gets the Sources associated with this MediaFile
		/// </summary>
		IList<IDbSource> IDbMediaFile.AssociatedSources
		{
			get { return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedSources(this); }
		}

		/// <summary>
		/// Is current media file located within the media directory.
		/// </summary>
		bool IDbMediaFile.IsInMediaDirectory
		{
			get
			{
				var fileName = (string)DataObject.Fields[ColumnTitleFileName] ?? string.Empty;
				// A name shorter than two characters cannot carry the "~\" prefix, and
				// Substring(0, 2) would throw on it.
				if (fileName.Length < 2)
				{
					return false;
				}

				return fileName.Substring(0,2).Equals("~\\");
			}
		}

		/// <summary>
		/// Deletes a local copy of the media file.
		/// Only if the media file is located within the media directory.
		/// </summary>
		/// <returns>
		/// True if the local copy was deleted.
		/// </returns>
		bool IDbMediaFile.DeleteLocalCopy()
		{
			bool result = false;

			// Only files stored in "~\" form are recycled. Files outside the media directory are
			// never touched.
			if (((IDbMediaFile) this).IsInMediaDirectory)
			{
				try
				{
					// JIRA VELBELIO-27800. Local copies of media were not being deleted.
					if (File.Exists(((IDbMediaFile) this).FileName))
					{
						// Recycle rather than delete so that the file can be restored from the recycle bin if necessary.
						ShellUtils.Recycle(((IDbMediaFile) this).FileName);
						// True is returned only when the file existed and Recycle did not throw.
						// Any exception leaves the result false.
						result = true;
					}
				}
				catch (Exception)
				{
					// we don't need to notify user of error. The file doesn't exits so never mind.
				}
			}

			return result;
		}

		/// <summary>
		/// Returns a collection of IDbMediaLinks linked to the current media file.
		/// </summary>
		IList<IDbMediaLink> IDbMediaFile.MediaLinks
		{
			get
			{
				return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetMediaLinks(this.ID);
			}
		}

		/// <summary>
		/// A change in the content of a media file will trigger the rebuilding of the ID.
		/// </summary>
		void IDbMediaFile.MediaFileContentChanged()
		{
			// check if sync data is available
			if (!((IDbManagersProvider)_manager.NextDB).DbSyncManager.IsSyncDataAvailable)
			{
				// Without sync data, this method changes nothing.
				return;
			}

			// check if the media is synced
			if (!((IDbManagersProvider)_manager.NextDB).DbSyncManager.IsMediaPresentInArtifactMap(this.ID))
			{
				// Media that is not in the artifact map is left untouched.
				return;
			}

			// this is done in a single transaction 
			using (IDQTransaction dq = this._manager.NextDB.BeginTransaction())
			{
				// A single timestamp is shared by this record, its links and all related rows, so
				// they all carry the same value.
				DateTime exactTime = DateTime.UtcNow;
				
				// update timestamp
				this.CreateDate = exactTime;
				this.UpdateDate = exactTime;
				((IDbMediaFile)this).FileModifiedTime = exactTime;
				// Saving inside the transaction resets the thumbnail flag, as every Save does.
				this.Save();

				// remove all references from artifact ref table to the current OldMediaFile
				// since in the new system this media won't exists
				string amtId = ((IDbManagersProvider)_manager.NextDB).DbSyncManager.GetArtifactAmtIdByVelbelioId(this.ID);
				// With no artifact id, no references are removed. The temporary media record is
				// still created, and the artifact map is still moved to its ID.
				if (amtId != null)
				{
					((IDbManagersProvider)_manager.NextDB).DbSyncManager.RemoveAllReferencesFromArtifactRef(amtId);
				}
				
				// this will trigger a new creation of the MFD and modification of the artifact map and ref map
				// but without sync knowing, except for the artifact /ref map which were updated
				IDbMediaFile newMedia = _manager.CreateMediaFile();

				// update the velbelio id for the artifact map record so nothing changes in the amt system
				((IDbManagersProvider)_manager.NextDB).DbSyncManager.ChangeVelbelioIdInArtifactMap(this.ID, ((IDbDataObject)newMedia).ID);

				// fiddle the media objects creation date
				IList<IDbMediaLink> mediaLinks = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetMediaLinks(this.ID);
				// Media links get both CreateDate and UpdateDate. The related people, facts and
				// sources below get only UpdateDate.
				foreach (IDbMediaLink mediaLink in mediaLinks)
				{
					IDbDataObject dataRow = (IDbDataObject) mediaLink;
					dataRow.CreateDate = exactTime;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}

				// fiddle the associated people
				IList<IDbPerson> assocPeople = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAllAssociatedPeople(this);
				foreach (IDbPerson person in assocPeople)
				{
					IDbDataObject dataRow = (IDbDataObject) person;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}

				// fiddle the associated facts
				IList<IDbFact> assocFacts = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedFacts(this);
				foreach (IDbFact fact in assocFacts)
				{
					IDbDataObject dataRow = (IDbDataObject) fact;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}
				
				// fiddle the associated sources
				IList<IDbSource> assocSources = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedSources(this);
				foreach (IDbSource source in assocSources)
				{
					IDbDataObject dataRow = (IDbDataObject) source;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}

				// remove new temp media record
				((IDbDataObject)newMedia).Remove();

				// end transaction
				dq.Commit();
			}
		}

		/// <summary>
		/// Updates the underlying media attributes.
		/// </summary>
		void IDbMediaFile.MediaItemUpdateCreationDateToNowUtc()
		{
			// this is done in a single transaction 
			using (IDQTransaction dq = this._manager.NextDB.BeginTransaction())
			{
				// Unlike MediaFileContentChanged, this does not check sync data, touch
				// FileModifiedTime or change the artifact map.
				DateTime exactTime = DateTime.UtcNow;

				// update timestamp
				this.CreateDate = exactTime;
				this.UpdateDate = exactTime;
				this.Save();

				// fiddle the media objects creation date
				IList<IDbMediaLink> mediaLinks = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetMediaLinks(this.ID);
				foreach (IDbMediaLink mediaLink in mediaLinks)
				{
					IDbDataObject dataRow = (IDbDataObject)mediaLink;
					dataRow.CreateDate = exactTime;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}

				// fiddle the associated people
				IList<IDbPerson> assocPeople = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAllAssociatedPeople(this);
				foreach (IDbPerson person in assocPeople)
				{
					IDbDataObject dataRow = (IDbDataObject)person;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}

				// fiddle the associated facts
				IList<IDbFact> assocFacts = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedFacts(this);
				foreach (IDbFact fact in assocFacts)
				{
					IDbDataObject dataRow = (IDbDataObject)fact;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}

				// fiddle the associated sources
				IList<IDbSource> assocSources = ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetAssociatedSources(this);
				foreach (IDbSource source in assocSources)
				{
					IDbDataObject dataRow = (IDbDataObject)source;
					dataRow.UpdateDate = exactTime;
					dataRow.Save();
				}

				// end transaction
				dq.Commit();
			}
		}

		#endregion

		#region IComparable interface implementation

		/// <summary>
		/// Compares MediaFile with another one.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns>The result of the comparison.</returns>
		int IComparable.CompareTo(object obj)
		{
			IDbMediaFile mediaFile = obj as IDbMediaFile;
			if (mediaFile != null)
			{
				// Media files are ordered by their ToString text. Any non-media argument throws.
				return ToString().CompareTo(mediaFile.ToString());
			}

			// The objects are not comparable.

			// Throw an exception.
			throw new ArgumentException("Object is not a(n) " + GetType().Name);
		}

		#endregion
		#region IDisposable member
		/// <summary>
		/// Free the associated unmanaged resources
		/// </summary>
		public void Dispose()
		{
			// call dispose
			this.Dispose(true);

			// tell garbage collector that we already cleaned up.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Free the associated unmanaged resources
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			// The guard makes repeated Dispose calls do nothing.
			if (!_disposed)
			{
				if (disposing)
				{
					// clear the thumbnail
					// NOte in order to display the new thumbnail, 
					// existing images need to be cleared (otherwise .net will display the old thumbnail)
					if (DataObject != null)
					{
						// Only the stored thumbnail field is cleared. _cachedThumbnail keeps
						// whatever image it held.
						DataObject.Fields[ColumnTitleThumbnail] = null;
					}
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Finalizer
		/// </summary>
		~NextDbMediaFile()
		{
			// Dispose(false) skips clearing the field, so the finalizer never touches DataObject.
			this.Dispose(false);
		}
		#endregion
	}

	#endregion
}
