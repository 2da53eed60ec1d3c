/*
 * Wraps one media-file row of the data object and exposes its columns through the explicit
 * IDbMediaFile members, reading empty text for null string columns. Paths inside the database
 * media directory are stored in a relative "~\" form and expanded again on read. A decoded
 * thumbnail and its size are cached on the instance, and _thumbnailModified tells GetDelta whether
 * the thumbnail column belongs in the delta; every Save and SaveWithoutTimeStamp clears that flag.
 * MediaFileContentChanged and MediaItemUpdateCreationDateToNowUtc restamp this record and its
 * links, people, facts and sources with one UTC time and the current sync version inside a
 * database transaction. Related notes, links and services are fetched through the manager's NextDB
 * managers, keyed by this record or its ID.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Search;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Services.Contracts.Interfaces;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbMediaFile : NextDbUpdateCreateSyncRecord, IDbMediaFile, IMediaServiceContainer
    {
        /// <summary>
        /// One metadata instance is shared by every media file and is what GetMetaData returns.
        /// </summary>
        public static NextDbMediaFileMetaData MetaData = new NextDbMediaFileMetaData();

        public const string ColumnTitleFileName = "FileName";
        public const string ColumnTitleCaption = "FileCaption";
        public const string ColumnTitleDescription = "FileDescription";
        public const string ColumnTitleFileDate = "FileDate";
        public const string ColumnTitleThumbnail = "Thumbnail";
        public const string ColumnTitleModifiedTime = "ModifiedTime";
        public const string ColumnTitleGUID = "GUID";
        public const string ColumnTitlePID = "PID";
        public const string ColumnTitleIsPrivate = "IsPrivate";
        public const string ColumnWatermarkId = "WID";
        public const string ColumnTitleUID = "UID";
        public const string ColumnTitleFileHash = "FileHash";
        public const string ColumnTitleParentID = "ParentID";
        public const string ColumnTitleFileType = "Type";

        /// <summary>
        /// Set by the thumbnail setter and by Save when the stored bytes fail to decode, read by
        /// GetDelta, and cleared after each save.
        /// </summary>
        private bool _thumbnailModified = false;
        private IDbMediaFileManager _manager;
        /// <summary>
        /// Once non-null, the Thumbnail getter returns this without reading the column again; only
        /// the setter replaces it with a different image.
        /// </summary>
        private System.Drawing.Image _cachedThumbnail = null;
        /// <summary>
        /// A size of (-1, -1) means no size is known, which turns off the getter's regeneration
        /// checks.
        /// </summary>
        private Size _szThumbnail = new Size(-1, -1);

        /// <summary>
        /// Serializes concurrent updates of the caption.
        /// </summary>
        private readonly object _captionLock = new object();

        public NextDbMediaFile(IDataObject dataObj, IDbMediaFileManager manager) : base(dataObj)
        {
            _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager => _manager;

        #region Modifications

        [Obsolete]
        internal override bool GetDelta(object[] x, object[] y, out object[] deltaX, out object[] deltaY)
        {
            // Array.Clone makes shallow copies, so blanking the thumbnail slot below leaves the
            // caller's arrays untouched.
            object[] xclone = (object[])x.Clone();
            object[] yclone = (object[])y.Clone();

            // When the thumbnail was not set since the last save, both sides get DBNull in that
            // slot, so the two arrays match in that column when the base delta is computed.
            if (!_thumbnailModified)
            {
                xclone[(int)FieldId.Thumbnail] = yclone[(int)FieldId.Thumbnail] = System.DBNull.Value;
            }

            return base.GetDelta(xclone, yclone, out deltaX, out deltaY);
        }

        #endregion // Modifications

        #region IDbMediaFile

        Guid IDbMediaFile.Guid
        {
            get => GuidUnboxing.Convert(DataObject.Fields[ColumnTitleGUID]);

            set => DataObject.Fields[ColumnTitleGUID] = value;
        }

        string IDbMediaFile.FileName
        {
            get
            {
                // A null column is read as an empty string, which then falls through to validation
                // below.
                var fileName = (string)DataObject.Fields[ColumnTitleFileName] ?? string.Empty;

                // A leading "~\" marks a path relative to the media directory; for example a
                // stored "~\photos\a.jpg" becomes "photos\a.jpg", is validated and is combined
                // with MediaDirectory.
                if (fileName.IndexOf("~\\").Equals(0))
                {
                    fileName = FileUtils.GetValidatedFilePath(fileName.Substring(2));
                    return Path.Combine(_manager.NextDB.MediaDirectory, fileName);
                }

                // Rooted paths are returned unchanged and relative ones are validated; if
                // IsPathRooted throws ArgumentException, the name is validated anyway.
                try
                {
                    if (!Path.IsPathRooted(fileName))
                    {
                        fileName = FileUtils.GetValidatedFilePath(fileName);
                    }
                }
                catch (ArgumentException)
                {
                    fileName = FileUtils.GetValidatedFilePath(fileName);
                }

                return fileName;
            }

            set
            {
                var fileName = value ?? string.Empty;
                // An absolute path under MediaDirectory, with either a backslash or the platform
                // separator after it, is stored in relative form. With MediaDirectory "C:\Media",
                // the value "C:\Media\x\y.jpg" is stored as "~\x\y.jpg", since Length + 1 also
                // skips the separator. Values already starting with "~" are stored as given.
                if (!fileName.StartsWith("~") && (fileName.IndexOf(_manager.NextDB.MediaDirectory + "\\") == 0 || fileName.IndexOf(_manager.NextDB.MediaDirectory + Path.DirectorySeparatorChar) == 0))
                {
                    fileName = "~\\" + fileName.Substring(_manager.NextDB.MediaDirectory.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
                }
                DataObject.Fields[ColumnTitleFileName] = fileName;
            }
        }

        string IDbMediaFile.Caption
        {
            get
            {
                return (string)DataObject.Fields[ColumnTitleCaption] ?? string.Empty;
            }

            set
            {
                // Writes to the caption are serialized by this lock; the getter reads without it.
                lock (_captionLock)
                {
                    DataObject.Fields[ColumnTitleCaption] = value ?? string.Empty;
                }
            }
        }

        string IDbMediaFile.Description
        {
            get => (string)DataObject.Fields[ColumnTitleDescription] ?? string.Empty;

            set => DataObject.Fields[ColumnTitleDescription] = value ?? string.Empty;
        }

        string IDbMediaFile.FileDate
        {
            get => (string)DataObject.Fields[ColumnTitleFileDate] ?? string.Empty;

            set => DataObject.Fields[ColumnTitleFileDate] = value ?? string.Empty;
        }

        System.Drawing.Image IDbMediaFile.Thumbnail
        {
            get
            {
                if (_cachedThumbnail != null)
                {
                    return _cachedThumbnail;
                }

                try
                {
                    // Null or empty bytes leave the cache null, so the getter returns null.
                    var rawData = GetData<byte[]>((int)FieldId.Thumbnail);

                    if (rawData != null && rawData.Length > 0)
                    {
                        Stream stream = new System.IO.MemoryStream(rawData);
                        _cachedThumbnail = new System.Drawing.Bitmap(stream);

                        // Check in case we changed thumbnail size
                        // regenerate the thumbnail
                        if (_szThumbnail.Width > 1 && _cachedThumbnail.Width != _szThumbnail.Width)
                        {
                            // When a size was recorded earlier and the decoded width differs, a
                            // new thumbnail is built from the media file. For example, with 120x90
                            // recorded and stored bytes that decode to 100x75,
                            // ImageUtils.CreateThumbnail is called on FileName.
                            _cachedThumbnail = ImageUtils.CreateThumbnail(((IDbMediaFile)this).FileName) as System.Drawing.Image;
                        }
                        else if(_szThumbnail.Height > 1 && _cachedThumbnail.Height != _szThumbnail.Height)
                        {
                            // The height is only checked when the width matched or no width was
                            // recorded.
                            _cachedThumbnail = ImageUtils.CreateThumbnail(((IDbMediaFile)this).FileName) as System.Drawing.Image;
                        }
                    }
                }
                catch
                {
                    // Any decode or regeneration failure yields null, but a bitmap already
                    // assigned to the cache before the failure stays cached and is returned by
                    // later calls.
                    return null;
                }

                // Images of one pixel or less in either dimension count as no thumbnail; an
                // accepted image's size becomes the recorded size for later checks.
                if (_cachedThumbnail != null && _cachedThumbnail.Width > 1 && _cachedThumbnail.Height > 1)
                {
                    _szThumbnail = new Size(_cachedThumbnail.Width, _cachedThumbnail.Height);
                    return _cachedThumbnail;
                }

                return null;
            }

            set
            {
                // The image is encoded before the cache changes; a value that is not a Bitmap
                // reaches SaveThumbnail as null.
                var rawData = VELBELIO.Shared.ImageUtils.SaveThumbnail(value as System.Drawing.Bitmap);

                _cachedThumbnail = value;
                SetData((int)FieldId.Thumbnail, rawData);

                // Set the FileModifiedTime if it doesn't equal FileLastWriteTime on the media
                // figure out if there is a mismatch and try to fix it
                if (((IDbMediaFile)this).FileName != null && File.Exists(((IDbMediaFile)this).FileName))
                {
                    // The file's last write time is clamped between dtMin and dtMax, so a write
                    // time later than dtMax is stored as dtMax.
                    System.DateTime fileTimeUTC = System.IO.File.GetLastWriteTimeUtc(((IDbMediaFile)this).FileName);
                    System.DateTime dtMax = new System.DateTime(2037, 12, 31);
                    System.DateTime dtMin = new System.DateTime(1970, 1, 1);
                    if (fileTimeUTC > dtMax) { fileTimeUTC = dtMax; }
                    if (fileTimeUTC < dtMin) { fileTimeUTC = dtMin; }
                    // FileModifiedTime is written only when it differs from the clamped time.
                    if (((IDbMediaFile)this).FileModifiedTime != fileTimeUTC)
                    {
                        ((IDbMediaFile)this).FileModifiedTime = fileTimeUTC;
                    }
                }

                // Null or tiny images reset the recorded size to (-1, -1), so the getter skips the
                // regeneration checks.
                if (value != null && value.Width > 1 && value.Height > 1)
                {
                    _szThumbnail = new Size(value.Width, value.Height);
                }
                else
                {
                    _szThumbnail = new Size(-1, -1);
                }

                // Set last, so the thumbnail column stays in the delta until the next save clears
                // the flag.
                _thumbnailModified = true;
            }
        }

        public override bool SaveWithoutTimeStamp()
        {
            var retVal = base.SaveWithoutTimeStamp();

            // Cleared whatever the base save returned.
            _thumbnailModified = false;

            return retVal;
        }

        public override bool Save()
        {
            // Sanity check on the thumbnail
            // Really it was being accessed in the memory stream while it was being saved so the thumbnail doesn't save properly
            // The thumbnail is regenerated so it's not a big deal
            var rawData = GetData<byte[]>((int)FieldId.Thumbnail);
            // The stored bytes are test-decoded. If the Bitmap constructor throws, the column is
            // cleared and the flag is set, so the save writes the null.
            if(rawData != null)
            {
                try
                {
                    Stream stream = new System.IO.MemoryStream(rawData);
                    Bitmap thumbnail = new System.Drawing.Bitmap(stream);
                }
                catch (Exception)
                {
                    SetData((int)FieldId.Thumbnail, null);
                    _thumbnailModified = true;
                }
            }
            var retVal = base.Save();
            // Cleared after the base save in every case, like SaveWithoutTimeStamp.
            _thumbnailModified = false;

            return retVal;
        }

        DateTime IDbMediaFile.FileModifiedTime
        {
            // A direct unboxing cast that throws if the column holds no DateTime.
            get => (DateTime)DataObject.Fields[ColumnTitleModifiedTime];

            set => DataObject.Fields[ColumnTitleModifiedTime] = value;
        }

        string IDbMediaFile.PID
        {
            get => (string)DataObject.Fields[ColumnTitlePID] ?? string.Empty;

            set => DataObject.Fields[ColumnTitlePID] = value ?? string.Empty;
        }

        #region Implementation of IDbMediaFile

        /// <summary>
        /// IsPrivate flags a media file to be excluded during syncing.
        /// </summary>
        bool IDbMediaFile.IsPrivate
        {
            get => DataObject.Fields[ColumnTitleIsPrivate].ToBool();

            set => DataObject.Fields[ColumnTitleIsPrivate] = value;
        }

        /// <summary>
        /// Identifies the latest watermarked version of this media file.
        /// Points to the entry in the media file table or null if no version of the
        /// media file is thought to be watermarked.
        /// </summary>
        public Nullable<Int64> WatermarkId
        {
            get => DataObject.Fields[ColumnWatermarkId].ToNInt64();

            set => DataObject.Fields[ColumnWatermarkId] = value;
        }

        /// <summary>
        /// Always true for this type, whatever the column values.
        /// </summary>
        bool IDbMediaFile.IsValid => true;

        string IDbMediaFile.FileHash => (string)DataObject.Fields[ColumnTitleFileHash] ?? string.Empty;

        Int64 IDbMediaFile.FileType => DataObject.Fields[ColumnTitleFileType].ToInt64();

        #endregion Implementation of IDbMediaFile

        IDbNote IDbMediaFile.CreateNote()
        {
            // Notes are created and listed by the database's note manager, which receives this
            // media file.
            return _manager.NextDB.DbNoteManager.CreateNote(this);
        }

        bool IDbMediaFile.Remove(IDbNote note)
        {
            return _manager.NextDB.DbNoteManager.RemoveObject(note);
        }

        IList<IDbNote> IDbMediaFile.Notes => _manager.NextDB.DbNoteManager.GetNotes(this);

        /// <summary>
        /// Each association list is queried fresh from the media-link manager on every read.
        /// </summary>
        IList<IDbFact> IDbMediaFile.AssociatedFacts => _manager.NextDB.DbMediaLinkManager.GetAssociatedFacts(this);

        IList<IDbPerson> IDbMediaFile.AssociatedPeople => _manager.NextDB.DbMediaLinkManager.GetAssociatedPeople(this);

        /// <summary>
        /// The true argument is passed through to GetAllAssociatedPeople unchanged.
        /// </summary>
        IList<IDbPerson> IDbMediaFile.AllAssociatedPeople => _manager.NextDB.DbMediaLinkManager.GetAllAssociatedPeople(this, true);

        IList<IDbPlace> IDbMediaFile.AssociatedPlaces => _manager.NextDB.DbMediaLinkManager.GetAssociatedPlaces(this);

        IList<IDbSource> IDbMediaFile.AssociatedSources => _manager.NextDB.DbMediaLinkManager.GetAssociatedSources(this);

        bool IDbMediaFile.IsInMediaDirectory
        {
            get
            {
                // Checks the raw stored value, not the expanded FileName, so only paths saved in
                // the relative "~\" form count as inside the media directory.
                var fileName = (string)DataObject.Fields[ColumnTitleFileName] ?? string.Empty;
                if (fileName.Length < 2)
                    return false;

                return fileName.Substring(0, 2).Equals("~\\");
            }
        }

        /// <summary>
        /// Deletes a local copy of the associated media file if it resides in the
        /// media directory of the current profile.
        /// </summary>
        /// <returns><c>true</c> if the file has been successfully deleted,
        /// <c>false</c> otherwise. Also returns <c>false</c> if the file resides
        /// outside the media directory.</returns>
        bool IDbMediaFile.DeleteLocalCopy()
        {
            // The result is true only when the file is in the media directory, exists, and
            // ShellUtils.Recycle returns without throwing; any exception is swallowed and gives
            // false.
            var ret = false;

            if (((IDbMediaFile)this).IsInMediaDirectory)
            {
                try
                {
                    if (System.IO.File.Exists(((IDbMediaFile)this).FileName))
                    {
                        ShellUtils.Recycle(((IDbMediaFile)this).FileName);
                        ret = true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return ret;
        }

        IList<VELBELIO.Data.DB.IDbMediaLink> IDbMediaFile.MediaLinks => _manager.NextDB.DbMediaLinkManager.GetMediaLinks(ID);

        void IDbMediaFile.MediaFileContentChanged()
        {
            // Without a sync manager or a link manager nothing happens: no restamping, no hash
            // update, no save.
            if (_manager?.NextDB?.DbSyncManager == null || _manager.NextDB.DbMediaLinkManager == null)
            {
                return;
            }

            // Every change below is grouped under one CommandBoundary on the current
            // CommandManager.
            using (var batch = new CommandBoundary("Change media content", CommandManager.Current))
            {
                //The NextDbMediaFile is part of the sync change set.
                if (_manager.NextDB.DbSyncManager.IsSyncDataAvailable &&
                    _manager.NextDB.DbSyncManager.IsMediaPresentInArtifactMap(ID))
                {
                    // The restamping branch runs only when sync data is available and this ID
                    // appears in the artifact map.
                    using (var transaction = _manager.NextDB.BeginTransaction())
                    {
                        //Create a new media file to hold the old content. The change to the content is recorded on this object.
                        var newMediaFile = _manager.CreateMediaFile();

                        // If CreateMediaFile returns null, the transaction is rolled back, but the
                        // hash update and the save after this branch still run.
                        if (newMediaFile != null)
                        {
                            //Update the media file....
                            var nowUtc = DateTime.UtcNow;

                            // This record gets the same UTC time for creation, update and file
                            // modification, plus the current sync version.
                            CreateDate = nowUtc;
                            UpdateDate = nowUtc;
                            SyncVersion = _manager.NextDB.SyncVersionManager.Version;
                            ((IDbMediaFile)this).FileModifiedTime = nowUtc;

                            Save();

                            // References are removed only when an artifact ID is found for this
                            // record.
                            var artifactId = _manager.NextDB.DbSyncManager.GetArtifactAmtIdByVelbelioId(ID);

                            if (artifactId != null)
                            {
                                _manager.NextDB.DbSyncManager.RemoveAllReferencesFromArtifactRef(artifactId);
                            }

                            //Duplicate any media attachment, these will be removed when the old media record is removed and
                            //the new media is reattached to all the media links.
                            _manager.NextDB.DbSyncManager.ChangeVelbelioIdInArtifactMap(ID, newMediaFile.ID);

                            // The artifact-map entry for this ID has just moved to the temporary
                            // record. Each link of this file is then restamped with the same time
                            // and version, including CreateDate.
                            foreach (var link in _manager.NextDB.DbMediaLinkManager.GetMediaLinks(ID))
                            {
                                link.CreateDate = nowUtc;
                                link.UpdateDate = nowUtc;
                                link.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                                link.Save();
                            }

                            // People, facts and sources get UpdateDate and SyncVersion only; their
                            // CreateDate is left as it was.
                            foreach (var person in _manager.NextDB.DbMediaLinkManager.GetAllAssociatedPeople(this, true))
                            {
                                person.UpdateDate = nowUtc;
                                person.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                                person.Save();
                            }

                            foreach (var fact in _manager.NextDB.DbMediaLinkManager.GetAssociatedFacts(this))
                            {
                                fact.UpdateDate = nowUtc;
                                fact.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                                fact.Save();
                            }

                            foreach (var source in _manager.NextDB.DbMediaLinkManager.GetAssociatedSources(this))
                            {
                                source.UpdateDate = nowUtc;
                                source.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                                source.Save();
                            }

                            //Remove the new media file. The mediafile links have been reassigned to this media file.
                            ((IDbDataObject)newMediaFile).Remove();

                            // The commit comes after every save and after the temporary record is
                            // removed, so they take effect together.
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                }

                // The hash update and the SaveWithoutTimeStamp after it run whether or not the
                // sync branch ran. They stay outside the transaction but inside the command
                // boundary.
                var hashService = GetHashService();

                hashService?.UpdateFileHash();

                //Save this object.
                SaveWithoutTimeStamp();
            }
        }

        void IDbMediaFile.MediaItemUpdateCreationDateToNowUtc()
        {
            // Performs the same restamping as the sync branch of MediaFileContentChanged, without
            // the artifact map or a temporary record. The managers are not null-checked here.
            using (var transaction = _manager.NextDB.BeginTransaction())
            {
                var nowUtc = DateTime.UtcNow;

                CreateDate = nowUtc;
                UpdateDate = nowUtc;
                SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                Save();

                foreach (var link in _manager.NextDB.DbMediaLinkManager.GetMediaLinks(ID))
                {
                    link.CreateDate = nowUtc;
                    link.UpdateDate = nowUtc;
                    link.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                    link.Save();
                }

                foreach (var person in _manager.NextDB.DbMediaLinkManager.GetAllAssociatedPeople(this, true))
                {
                    person.UpdateDate = nowUtc;
                    person.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                    person.Save();
                }

                foreach (var fact in _manager.NextDB.DbMediaLinkManager.GetAssociatedFacts(this))
                {
                    fact.UpdateDate = nowUtc;
                    fact.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                    fact.Save();
                }

                foreach (var source in _manager.NextDB.DbMediaLinkManager.GetAssociatedSources(this))
                {
                    source.UpdateDate = nowUtc;
                    source.SyncVersion = _manager.NextDB.SyncVersionManager.Version;

                    source.Save();
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// A null, DBNull or empty FileName column marks the record as a folder.
        /// </summary>
        bool IDbMediaFile.IsFolder => string.IsNullOrEmpty(DataObject.Fields[ColumnTitleFileName]?.ToString());

        /// <summary>
        /// Parent id of this media file. Use in the folder hierarchy scenario
        /// </summary>
        int IDbMediaFile.ParentID
        {
            // A null column reads as 0.
            get => Convert.ToInt32(DataObject.Fields[ColumnTitleParentID] ?? 0);
            set => DataObject.Fields[ColumnTitleParentID] = value;
        }

        /// <summary>
        /// Child media of this media file (folders or files). Use in the folder hierarchy scenario
        /// </summary>
        public IList<IDbMediaFile> ChildMedia => _manager.GetMediaByParentID(ID);

        #endregion IDbMediaFile

        #region IComparable

        int IComparable.CompareTo(object obj)
        {
            // Media files are ordered by their ToString text. A null argument or any other type
            // throws ArgumentException.
            var file = obj as IDbMediaFile;

            if (file != null)
            {
                return ToString().CompareTo(file.ToString());
            }

            var builder = new System.Text.StringBuilder();
            builder.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(builder.ToString());
        }

        #endregion // IComparable

        #region IDisposable Members

        /// <summary>
        /// Runs the full dispose path, then skips the finalizer, whose dispose path only sets the
        /// flag.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources
            Dispose(true);

            // Tell the garbage collector that the object doesn't require any
            // cleanup when collected since Dispose was called explicitly.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of resources, release any held references so garbage collector can do its job
        /// </summary>
        /// <param name="disposing"></param>
        public virtual void Dispose(bool disposing)
        {
            // Only the first call does any work; later calls and the finalizer do nothing once
            // _disposed is true.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Free other state (managed objects).
                    if (DataObject != null)
                    {
                        // The thumbnail column is nulled by name without touching _cachedThumbnail
                        // or _thumbnailModified.
                        DataObject.Fields[ColumnTitleThumbnail] = null;
                    }
                }

                _disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        ~NextDbMediaFile()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        private bool _disposed = false;
        #endregion IDisposable Members

        #region Implement IMediaServiceContainer

        public IMediaHashService GetHashService()
        {
            // Both services are looked up from the manager by this record's ID on every call.
            return _manager.GetHashService(ID);
        }

        public IMediaPathService GetPathService()
        {
            return _manager.GetPathService(ID);
        }
        #endregion Implement IMediaServiceContainer
    }
}
