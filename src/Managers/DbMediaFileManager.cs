/*
 * Creates, looks up, links and lists the media file records of the NextDB database, working
 * through the media file provider held in _mediaFileProvider. The creation methods build a
 * dictionary of column values that is stamped with one UTC time, a new GUID and the current sync
 * version, then insert it and may link the new record to another object. In OnSaved, the
 * constructor's cached FileHash column index is used to decide when the cached total media size
 * goes stale, and MediaSaved is then raised. Most query methods call the provider, pass
 * DataIsNotAvailableException to HandleException and fall back to an empty or zero result. The
 * sorted-list methods turn a sort order into sort descriptors, start a provider task and wrap its
 * result in a DbSearchableMediaSortedList that rebuilds objects through Get and GetCached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using DataObjectProvider = VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils.Media;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using VELBELIO.Data.NextDB.Utils;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Implements access to NextDB MediaFile objects
    /// </summary>
    public class DbMediaFileManager : DbDataManager, IDbMediaFileManager, IDbManagerMediaServiceProvider, IExtendedDbMediaFileManager
    {
        /// <summary>
        /// Assigned once in the constructor. It backs DataProvider for the base class and is the
        /// source of the hash and path services.
        /// </summary>
        private IMediaFileProvider _mediaFileProvider;
        /// <summary>
        /// Position of the FileHash column in the NewValues and OldValues arrays of save events.
        /// OnSaved indexes both arrays with it.
        /// </summary>
        private int _hashColumnIndex;

        public DbMediaFileManager(IVelbelioDatabaseNext nextDB, IMediaFileProvider mediaFileProvider)
            : base(nextDB)
        {
            _mediaFileProvider = mediaFileProvider;
            // MetaData is the override that returns NextDbUtil.MediaFile, so the index is resolved
            // before any save event can reach OnSaved.
            _hashColumnIndex = MetaData.Table.ColumnIndexFast("FileHash");
            // The property is get-only, so the constructor is the only place it can be set.
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbMediaFileManager>();
            // Runs after _mediaFileProvider is assigned, because DataProvider reads
            // MediaFileProvider, which reads that field.
            OnProviderSetup(_mediaFileProvider);
        }

        #region Properties

        /// <summary>
        /// The base class reaches the provider through this override, so base lookups, inserts and
        /// filters all run against the media file provider.
        /// </summary>
        protected override IDataObjectProvider DataProvider => MediaFileProvider;

        public IMediaFileProvider MediaFileProvider => _mediaFileProvider;

        /// <summary>
        /// Counts every media record through the provider, with no filter, and narrows the result
        /// to Int32. HasItems and HasItemsWithTagId build on it.
        /// </summary>
        public Int32 MediaCount
        {
            get
            {
                return (Int32)MediaFileProvider.GetCount();
            }
        }

        public bool HasItems => MediaCount > 0;

        /// <summary>
        /// Runs a counting query each time it is read. It matches FileName against
        /// ImageUtils.IsImageRegEx with SQL REGEXP, so a record counts as an image only by its
        /// stored file name.
        /// </summary>
        public bool HasImages => GetNumberOfObjectsByFilter("FileName REGEXP ?", ImageUtils.IsImageRegEx) > 0;

        protected override IDbDataObjectMetaData MetaData => NextDbUtil.MediaFile;

        /// <summary>
        /// The save hook must also run when only a MediaSaved subscriber exists, because OnSaved is
        /// the only place the event is raised.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled => base.HaveOnSavedToBeCalled || MediaSaved != null;

        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        #endregion

        #region Public

        /// <summary>
        /// Raised at the end of OnSaved, after the base handling and after any invalidation of the
        /// total media size.
        /// </summary>
        public event EventHandler<DataEventArgs> MediaSaved;

        #endregion

        #region Protected

        /// <summary>
        /// Invalidates the cached total media size in three cases: an insert (new values only), a
        /// delete (old values only), and an update whose FileHash changed. For example, an update
        /// that edits only the caption keeps the cached size. MediaSaved is raised in every case.
        /// </summary>
        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            if (e.NewValues != null && e.OldValues == null)
            {
                NextDB.DbSettingsManager.InvalidateTotalMediaSize();
            }
            else if (e.NewValues == null && e.OldValues != null)
            {
                NextDB.DbSettingsManager.InvalidateTotalMediaSize();
            }
            else if (e.NewValues != null && e.OldValues != null && !Equals(e.NewValues[_hashColumnIndex], e.OldValues[_hashColumnIndex]))
            {
                NextDB.DbSettingsManager.InvalidateTotalMediaSize();
            }

            MediaSaved?.Invoke(this, e);
        }

        /// <summary>
        /// Factory hook for the base class, which wraps raw provider rows through it into
        /// NextDbMediaFile objects bound to this manager.
        /// </summary>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }
        #endregion
        #region Private

        private NextDbMediaFile CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbMediaFile(ido, this);
        }

        #endregion

        #region IDbMediaFileManager

        /// <summary>
        /// Typed view of the base wrapper. GetMediaFiles and the sorted-list accessors pass it
        /// along as the way to rebuild a media file from a provider row.
        /// </summary>
        protected IDbMediaFile Get(IDataObject ido)
        {
            return (IDbMediaFile)base.Get(ido);
        }

        /// <summary>
        /// Passed with Get to AccessorsDbObjectProvider, so sorted lists can reach objects already
        /// held by the base cache by ID.
        /// </summary>
        protected IDbMediaFile GetCached(int objID)
        {
            return (IDbMediaFile)base.GetCached(objID);
        }

        /// <summary>
        /// A null from the base lookup stays null after the reference cast. A non-media object
        /// would fail the cast.
        /// </summary>
        public IDbMediaFile Get(int id)
        {
            IDbDataObject dataObject = GetDataObject(id);
            return (IDbMediaFile)dataObject;
        }

        /// <summary>
        /// Inserts a row from raw values. Unlike CreateMediaFile, it adds no timestamps, GUID or
        /// sync version and makes no link.
        /// </summary>
        public IDbMediaFile InsertObject(object[] data)
        {
            IDbDataObject ido = InsertDataObject(data);
            return (IDbMediaFile)ido;
        }

        public bool SaveObject(IDbMediaFile dbDO)
        {
            return SaveDataObject(dbDO);
        }

        /// <summary>
        /// For each person, fact and source associated with the file, this adds step to the direct
        /// media counter, saves the entity and then calls AdjustLinkedMediaCounters with the same
        /// step. RemoveObject passes -1. A null file changes nothing, and null entries in the
        /// association lists are skipped.
        /// </summary>
        protected void AdjustMediaCounts(IDbMediaFile file, int step)
        {
            if (file != null)
            {
                foreach (IDbPerson person in file.AssociatedPeople)
                {
                    if (person != null)
                    {
                        // The hard cast requires every associated entity to implement
                        // IDbMediaCounter. The following null test cannot catch an entity that
                        // does not.
                        IDbMediaCounter mc = (IDbMediaCounter)person;
                        if (mc != null)
                            mc.MediaDirectlyLinkedCount += step;
                        person.Save();

                        AdjustLinkedMediaCounters(mc, step);
                    }
                }

                foreach (IDbFact item in file.AssociatedFacts)
                {
                    if (item != null)
                    {
                        IDbMediaCounter mc = (IDbMediaCounter)item;
                        if (mc != null)
                            mc.MediaDirectlyLinkedCount += step;
                        item.Save();
                        AdjustLinkedMediaCounters(mc, step);
                    }
                }

                foreach (IDbSource item in file.AssociatedSources)
                {
                    if (item != null)
                    {
                        IDbMediaCounter mc = (IDbMediaCounter)item;
                        if (mc != null)
                            mc.MediaDirectlyLinkedCount += step;
                        item.Save();
                        AdjustLinkedMediaCounters(mc, step);
                    }
                }
            }
        }

        /// <summary>
        /// The counters are lowered first, while the file's associated people, facts and sources
        /// are still read from the record about to be removed.
        /// </summary>
        public bool RemoveObject(IDbMediaFile dbDO)
        {
            AdjustMediaCounts(dbDO, -1);
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// Copies MediaData into an existing record and saves it at once. Null text becomes an
        /// empty string and an invalid PID is stored as an empty string. The file name is copied as
        /// given, without the "~\" form that CreateMediaFile applies.
        /// </summary>
        public IDbMediaFile InitializeDbMediaWithMedia(IDbMediaFile dest, MediaData src)
        {
            dest.PID = src.PID.IsValid ? src.PID.ToString() : string.Empty;
            dest.Caption = src.Caption ?? string.Empty;
            dest.FileDate = src.Date ?? string.Empty;
            dest.Description = src.Description ?? string.Empty;
            dest.FileName = src.Filename ?? string.Empty;
            dest.Save();
            return dest;
        }

        /// <summary>
        /// Inverse of InitializeDbMediaWithMedia: empty strings become null and an empty PID
        /// becomes MediaID 0. A caption of "" therefore round-trips as null and back to "".
        /// </summary>
        public static MediaData InitializeMediaDataWithDbMedia(MediaData dest, IDbMediaFile src)
        {
            dest.ID = src.ID;
            // Relies on the explicit conversions from string and from int to MediaID.
            dest.PID = !string.IsNullOrEmpty(src.PID) ? (MediaID)src.PID : (MediaID)0;
            dest.Caption = string.IsNullOrEmpty(src.Caption) ? null : src.Caption;
            dest.Date = string.IsNullOrEmpty(src.FileDate) ? null : src.FileDate;
            dest.Description = string.IsNullOrEmpty(src.Description) ? null : src.Description;
            dest.Filename = string.IsNullOrEmpty(src.FileName) ? null : src.FileName;
            return dest;
        }

        /// <summary>
        /// Fetches the set of media IDs linked to any person once, then visits every media record
        /// (the null filter) and keeps those whose ID is missing from that set. The work is one
        /// pass over all records with a constant-time key lookup each.
        /// </summary>
        public IList<IDbMediaFile> MediaNotLinkedToAnyPerson
        {
            get
            {
                List<IDbMediaFile> result = new List<IDbMediaFile>();

                // IDs of media in MediaPerson, PersonEmbeddedMedia and RelationshipEmbeddedMedia tables
                Dictionary<int, int> mediaIds = NextDB.DbMediaLinkManager.MediaIDsLinkedToAnyPerson;

                FilterAndProcess(delegate (IDbMediaFile dbMediaFile) {
                    int id = dbMediaFile.ID;

                    // object not in those tables => not linked to person
                    if (!mediaIds.ContainsKey(id))
                    {
                        result.Add(dbMediaFile);
                    }
                }, null);

                return result;
            }
        }

        /// <summary>
        /// Complement of MediaNotLinkedToAnyPerson. It uses the same ID set and full scan, but
        /// keeps the records whose ID is present.
        /// </summary>
        public IList<IDbMediaFile> MediaLinkedToAnyPerson
        {
            get
            {
                List<IDbMediaFile> result = new List<IDbMediaFile>();

                // IDs of media in MediaPerson, PersonEmbeddedMedia and RelationshipEmbeddedMedia tables
                Dictionary<int, int> mediaIds = NextDB.DbMediaLinkManager.MediaIDsLinkedToAnyPerson;

                FilterAndProcess(delegate (IDbMediaFile dbMediaFile) {
                    int id = dbMediaFile.ID;

                    // object  in those tables => linked to person
                    if (mediaIds.ContainsKey(id))
                    {
                        result.Add(dbMediaFile);
                    }
                }, null);

                return result;
            }
        }

        /// <summary>
        /// Builds one "?" placeholder per linked ID and passes the IDs as parameters. For example,
        /// IDs [3, 7] give "ID NOT IN (?,?)" with 3 and 7 bound in that order. A null result from
        /// the filter is replaced by an empty list.
        /// </summary>
        public IList<IDbMediaFile> MediaNotLinkedToAnySource
        {
            get
            {
                IList<IDbMediaFile> result = null;
                // IDs of media in MediaSource, EmbeddedMediaSource and SourceTemplateMedia tables
                List<long> mediaIds = NextDB.DbMediaLinkManager.GetMediaIDSLinkedtoAnySource();

                // ConvertAll maps each ID to "?", so the placeholder count always equals the
                // parameter count.
                string filter = $"ID NOT IN ({string.Join(",", mediaIds.ConvertAll((long id) => "?"))})";

                result = GetObjectsByFilter<IDbMediaFile>(filter, mediaIds.Cast<object>().ToArray());
                if (result == null)
                    result = new List<IDbMediaFile>();
                return result;
            }
        }

        /// <summary>
        /// Same parameter scheme as MediaNotLinkedToAnySource, but with IN, so it returns only the
        /// media present in the source link tables.
        /// </summary>
        public IList<IDbMediaFile> MediaLinkedToAnySource
        {
            get
            {
                IList<IDbMediaFile> result = null;
                // IDs of media in MediaSource, EmbeddedMediaSource and SourceTemplateMedia tables
                List<long> mediaIds = NextDB.DbMediaLinkManager.GetMediaIDSLinkedtoAnySource();
                string filter = $"ID IN ({string.Join(",", mediaIds.ConvertAll((long id) => "?"))})";

                result = GetObjectsByFilter<IDbMediaFile>(filter, mediaIds.Cast<object>().ToArray());
                if (result == null)
                    result = new List<IDbMediaFile>();
                return result;
            }
        }

        /// <summary>
        /// Creates the media file.
        /// </summary>
        /// <returns>IDbMediaFile.</returns>
        public IDbMediaFile CreateMediaFile()
        {
            // Creates an unlinked placeholder record. The order value -1 is passed on but has no
            // effect when there is no object to link to.
            return CreateMediaFile(null, (MediaData)null, -1);
        }

        /// <summary>
        /// Creates the media file.
        /// </summary>
        /// <param name="mediaData">Data of the media file</param>
        /// <returns>IDbMediaFile.</returns>
        public IDbMediaFile CreateMediaFile(MediaData mediaData)
        {
            // Creates a record filled from mediaData without linking it.
            return CreateMediaFile(null, mediaData, -1);
        }

        /// <summary>
        /// Creates the media file.
        /// </summary>
        /// <param name="dataObject">Database object to link this media item to.</param>
        /// <returns>IDbMediaFile.</returns>
        public IDbMediaFile CreateMediaFile(IDbDataObject dataObject, int order)
        {
            // Creates a placeholder record and links it to dataObject at the given order.
            return CreateMediaFile(dataObject, null, order);
        }

        /// <summary>
        /// Creates the media file.
        /// </summary>
        /// <param name="dataObject">Database object to link this media item to.</param>
        /// <param name="mediaData">Data of the media file</param>
        /// <returns>IDbMediaFile.</returns>
        public IDbMediaFile CreateMediaFile(IDbDataObject dataObject, MediaData mediaData, int order)
        {
            // All other overloads end here. A null mediaData gives a placeholder row with empty
            // text and ParentID 0, and that row has no Thumbnail or Type key. The link is made
            // only after the insert, because it needs the inserted record.
            IDbMediaFile dbDataObject = null;
            IDictionary<string, object> data = new Dictionary<string, object>();
            // A single captured time is used for ModifiedTime, CreateDate and UpdateDate, so a new
            // record has all three equal.
            DateTime tm = DateTimeProvider.Instance.CurrentUTC;  // store this time

            if (mediaData != null)
            {
                // there is media associated with this item
                data["FileName"] = GetMediaFileName(mediaData.Filename);
                // An empty caption falls back to the file name without its extension. For example,
                // "C:\Media\a\b.jpg" gives the caption "b".
                data["FileCaption"] = string.IsNullOrEmpty(mediaData.Caption) ? Path.GetFileNameWithoutExtension(mediaData.Filename) : mediaData.Caption;
                data["FileDescription"] = mediaData.Description ?? "";
                data["FileDate"] = mediaData.Date ?? "";
                // The thumbnail is serialized by ImageUtils.SaveThumbnail. When mediaData has no
                // thumbnail, the column gets null.
                data["Thumbnail"] = mediaData.Thumbnail != null ? ImageUtils.SaveThumbnail(mediaData.Thumbnail as Bitmap) : null;
                data["ModifiedTime"] = tm;
                data["GUID"] = Guid.NewGuid();
                // An invalid PID is stored as an empty string, which
                // InitializeMediaDataWithDbMedia reads back as MediaID 0.
                data["PID"] = mediaData.PID.IsValid ? mediaData.PID.ToString() : "";
                data["CreateDate"] = tm;
                data["UpdateDate"] = tm;
                data["IsPrivate"] = false;
                // Every new row is stamped with the sync manager's current version.
                data["SyncVersion"] = NextDB.SyncVersionManager.Version;
                data["UID"] = "";
                // The hash is stored as given. Later changes to this column are what make OnSaved
                // invalidate the total media size.
                data["FileHash"] = mediaData.FileHash;
                data["Type"] = (int)mediaData.FileType;
                data["ParentID"] = mediaData.ParentID;
            }
            else
            {
                // no associated media - create a place holder
                data["FileName"] = "";
                data["FileCaption"] = "";
                data["FileDescription"] = "";
                data["FileDate"] = "";
                data["ModifiedTime"] = tm;
                data["GUID"] = Guid.NewGuid();
                data["PID"] = "";
                data["CreateDate"] = tm;
                data["UpdateDate"] = tm;
                data["IsPrivate"] = false;
                data["SyncVersion"] = NextDB.SyncVersionManager.Version;
                data["UID"] = "";
                data["FileHash"] = "";
                data["ParentID"] = 0;
            }

            dbDataObject = InsertNewDataObject<IDbMediaFile>(data);

            if (dataObject != null)
            {
                // save the new media object
                NextDB.DbMediaLinkManager.AddMediaFile(dataObject, dbDataObject, order);
            }

            return dbDataObject;
        }

        /// <summary>
        /// Inserts a row whose only content is the caption. It shares the single-timestamp, GUID
        /// and sync-version stamping of CreateMediaFile and, unlike CreateMediaFile, sets no
        /// ParentID or Type key.
        /// </summary>
        public IDbMediaFile CreateMediaFolder(string caption)
        {
            DateTime tm = DateTimeProvider.Instance.CurrentUTC;  // store this time

            IDictionary<string, object> data = new Dictionary<string, object>();
            
            data["FileName"] = "";
            data["FileCaption"] = caption;
            data["FileDescription"] = "";
            data["FileDate"] = "";
            data["ModifiedTime"] = tm;
            data["GUID"] = Guid.NewGuid();
            data["PID"] = "";
            data["CreateDate"] = tm;
            data["UpdateDate"] = tm;
            data["IsPrivate"] = false;
            data["SyncVersion"] = NextDB.SyncVersionManager.Version;
            data["UID"] = "";
            data["FileHash"] = "";

            return InsertNewDataObject<IDbMediaFile>(data);
        }

        /// <summary>
        /// Stores files inside the media directory as "~\" plus the relative path. Example: with
        /// MediaDirectory "C:\Media", "C:\Media\a\b.jpg" becomes "~\a\b.jpg". The match must start
        /// at position 0 and include the separator (a backslash or the system's, stored as a
        /// backslash), so "C:\MediaOld\x.jpg" is left unchanged. A null name and paths outside the
        /// folder are returned as given.
        /// </summary>
        private string GetMediaFileName(string fileName)
        {
            // Both prefixes are tested so that a name built with the system separator also
            // matches. On Windows, the two tests are the same.
            if (fileName != null && (fileName.IndexOf(NextDB.MediaDirectory + "\\") == 0 || fileName.IndexOf(NextDB.MediaDirectory + Path.DirectorySeparatorChar) == 0))
            {
                // The Substring skips the directory and the one separator after it. For example,
                // with MediaDirectory "/media", "/media/a/b.jpg" becomes "~\a\b.jpg".
                fileName = "~\\" + fileName.Substring(NextDB.MediaDirectory.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
            }
            return fileName;
        }

        /// <summary>
        /// Gets indecies of IDbMediaFile items associated with FactBase object
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="includePrivate"></param>
        /// <returns>List of media file indexes.</returns>
        public IList<long> GetMediaFilesIds(IDbDataObject dataObject, bool includePrivate)
        {
            // Reads LinkTableID through IDbDataObjectMetaData, so dataObject must implement that
            // interface. A null result or unavailable data gives an empty list.
            IList<long> mediaFilesIds = null;
            try
            {
                mediaFilesIds = MediaFileProvider.GetMediaFilesIdsLinkedToObject(
                    dataObject.ID, ((IDbDataObjectMetaData)dataObject).Table.LinkTableID, includePrivate);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            if (mediaFilesIds == null)
            {
                mediaFilesIds = new List<long>();
            }
            return mediaFilesIds;
        }

        /// <summary>
        /// Returns media ID by the file name
        /// </summary>
        /// <param name="fileName">File name - should be fully qualified except media folder should be replaced with ~</param>
        /// <param name="ignoreCase">Ignore case - set to false for performance reasons</param>
        /// <returns>Media ID (-1 - if not found)</returns>
        public long GetMediaFileIdByFileName(string fileName, bool ignoreCase)
        {
            // The name is normalized first, so a full path inside the media folder matches the
            // stored "~\" form. The ignoreCase option applies UPPER to both the column and the
            // parameter.
            string filter = ignoreCase ? "UPPER(FileName) = UPPER(?)" : "FileName = ?";
            return GetObjectIdByFilter(filter, GetMediaFileName(fileName));
        }

        public IEnumerable<int> GetMediaIdsByNoteId(int noteId)
        {
            IEnumerable<int> result;
            try
            {
                // Select is deferred, so the int conversion runs when the caller enumerates, after
                // this try block has exited. Only exceptions thrown by the provider call itself
                // are caught here.
                result = _mediaFileProvider.GetMediaIdsByNoteId(noteId).Select(mediaId => (int)mediaId);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
                result = Enumerable.Empty<int>();
            }
            return result;
        }

        public IEnumerable<int> GetMediaIdsByTagId(int tagId)
        {
            IEnumerable<int> result;
            try
            {
                // Passes -1 as the second argument, where HasItemsWithTagId passes 1.
                result = _mediaFileProvider.GetMediaIdsByTagId(tagId, -1).Select(mediaId => (int)mediaId);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
                result = Enumerable.Empty<int>();
            }
            return result;
        }

        public IEnumerable<int> GetMediaByFileName(string fileName)
        {
            IEnumerable<int> result;
            try
            {
                // The file name is passed as given, without the "~\" normalization that
                // GetMediaFileIdByFileName applies.
                result = _mediaFileProvider.GetMediaByFileName(fileName).Select(mediaId => (int)mediaId);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
                result = Enumerable.Empty<int>();
            }
            return result;
        }

        /// <summary>
        /// Wraps each linked provider row through Get. A null list or unavailable data gives an
        /// empty list, not null.
        /// </summary>
        public IList<IDbMediaFile> GetMediaFiles(IDbDataObject dataObject)
        {
            List<IDbMediaFile> mediaFiles = null;
            try
            {
                IList<IDataObject> mediaFilesIdos = MediaFileProvider.GetMediaFilesLinkedToObject(
                    dataObject.ID, dataObject.Table.LinkTableID);
                if (mediaFilesIdos != null)
                {
                    mediaFiles = mediaFilesIdos.Select(ido => Get(ido)).ToList();
                }
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            if (mediaFiles == null)
            {
                mediaFiles = new List<IDbMediaFile>();
            }
            return mediaFiles;
        }

        /// <summary>
        /// Loads the full list of linked rows and returns its size. A null list or unavailable data
        /// gives 0.
        /// </summary>
        public int GetMediaFilesCount(IDbDataObject dataObject)
        {
            int count = 0;
            try
            {
                System.Collections.Generic.IList<VELBELIO.Data.DF.DataObjects.IDataObject> mediaFilesIdos = MediaFileProvider.GetMediaFilesLinkedToObject(
                    dataObject.ID, dataObject.Table.LinkTableID);
                if (mediaFilesIdos != null)
                {
                    count = mediaFilesIdos.Count;
                }
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return count;
        }

        /// <summary>
        /// A positive tagId asks only whether some media carries that tag. Any other value, such as
        /// 0, falls back to whether any media exists. Unavailable data gives false.
        /// </summary>
        public bool HasItemsWithTagId(int tagId)
        {
            try
            {
                if (tagId > 0)
                {
                    return _mediaFileProvider.GetMediaIdsByTagId(tagId, 1).Any();
                }
                return HasItems;
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return false;
        }

        /// <summary>
        /// Gets indexes of LinkTable rows which contain a MediaFile with the given index
        /// </summary>
        /// <param name="mediaFileID">Media file ID</param>
        /// <param name="linkTableID"></param>
        /// <returns>List of LinkTable indexes</returns>
        public IList<int> GetLinkTableObjectIDsWhichContainsMedia(int mediaFileID, int linkTableID)
        {
            // Narrows each long ID to int. A null list from the provider is returned as null,
            // while unavailable data gives an empty list.
            IList<int> linkTableIDSs = null;
            try
            {
                IList<long> sqlTableList = MediaFileProvider.GetLinkTableObjectIDsWhichContainsMedia(
                    mediaFileID, linkTableID);

                if (sqlTableList != null)
                {
                    linkTableIDSs = sqlTableList.Select(l => (int)l).ToList();
                }
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
                linkTableIDSs = new List<int>();
            }
            return linkTableIDSs;
        }

        /// <summary>
        /// Returns the count of all DISTINCT media Ids linked to given <paramref name="dataObject"/>.
        /// If <paramref name="dataObject"/> is a fact, then the returned IDs include DISTINCT media-id linked to given fact,media-ids linked to person-media relation,media-ids linked to all sources-media relation.
        /// If <paramref name="dataObject"/> is a relationship fact, then the returned IDs include DISTINCT media-ids linked to relationship, media-ids linked to given relationship-fact, media-ids linked to source-media relation
        /// If <paramref name="dataObject"/> is a person, then the returned IDs include DISTINCT media-ids linked to person, media-ids linked to person-media relation, media-ids linked to all facts-media relation, media-ids linked to all source-media relation
        /// If <paramref name="dataObject"/> is a relationship, then the returned IDs include all DISTINCT media-ids of relationship,media-ids of relationship-facts media-ids of source-media relationship
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        public long GetCountOfAllMediaLinkedToObject(IDbDataObject dataObject, CancellationToken token)
        {
            // The token is handed to the provider. Only DataIsNotAvailableException is caught, and
            // that case gives 0.
            long count = 0;
            try
            {
                count = MediaFileProvider.GetCountOfAllMediaLinkedToObject(dataObject.ID, dataObject.Table.LinkTableID, token);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
            }
            return count;
        }


        /// <summary>
        /// Returns the count of all DISTINCT media linked to given <paramref name="person"/>.
        /// The counted media include medias linked to the person, to the person's facts (including relation facts) and to the source of the person's facts (including relation facts).
        /// </summary>
        /// <param name="person"></param>
        /// <returns></returns>
        public long GetCachedCountOfAllMediaLinkedToPerson(IDbPerson person)
        {
            // Gathers media lazily from the person, the person's facts and their sources, each
            // source link's fact and its sources, and each relationship and its facts. Nothing is
            // read until Count runs. Distinct over Guid counts a file reached along several paths
            // once: a photo linked to the person and to one of the person's facts counts as 1.
            IEnumerable<IDbMediaFile> mediaFilesIDs = person.MediaFiles;
            mediaFilesIDs = mediaFilesIDs.Concat(GetMediaFilesFromFacts(person.Facts));
            foreach (IDbSourceLink sourceLink in person.AssociatedSourceLinks)
            {
                mediaFilesIDs = mediaFilesIDs.Concat(sourceLink.AssociatedFact.MediaFiles);
                mediaFilesIDs = mediaFilesIDs.Concat(GetMediaFilesFromSources(sourceLink.AssociatedFact.Sources));
            }
            foreach (IDbRelationship relationship in person.Relationships)
            {
                mediaFilesIDs = mediaFilesIDs.Concat(relationship.MediaFiles);
                mediaFilesIDs = mediaFilesIDs.Concat(GetMediaFilesFromFacts(relationship.Facts));
            }
            return mediaFilesIDs.Select(mf => mf.Guid).Distinct().Count();
        }

        static IEnumerable<IDbMediaFile> GetMediaFilesFromSources(IEnumerable<IDbSource> sources)
        {
            // A null source list gives an empty sequence, and null entries are skipped.
            return sources?.Where(s => s != null).SelectMany(s => s.MediaFiles) ?? Enumerable.Empty<IDbMediaFile>();
        }

        /// <summary>
        /// The facts list must be non-null, because foreach is run on it directly. Each fact
        /// contributes its own media and the media of its sources.
        /// </summary>
        static IEnumerable<IDbMediaFile> GetMediaFilesFromFacts(IList<IDbFact> facts)
        {
            IEnumerable<IDbMediaFile> mediaFilesIDs = Enumerable.Empty<IDbMediaFile>();
            foreach (IDbFact fact in facts)
            {
                mediaFilesIDs = mediaFilesIDs.Concat(fact.MediaFiles);
                mediaFilesIDs = mediaFilesIDs.Concat(GetMediaFilesFromSources(fact.Sources));
            }
            return mediaFilesIDs;
        }

        /// <summary>
        /// Returns photo medias sorted by given <paramref name="sortOrder"/>, either all of them or only those linked to <paramref name="dbObject"/>.
        /// </summary>
        /// <param name="dbObject"></param>
        /// <returns></returns>
        public Task<IDbUpdatableMediaSortedList> GetSortedPhotosMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.All, FolderSettings? folderSettings = null)
        {
            // The sort descriptors are built before any provider call, so an unsupported sort
            // order throws from this method itself rather than through the returned task.
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            // With no object, the query returns all photo media. With an object, it is limited to
            // media linked to that object's ID in its link table.
            Task<IUpdatableSortedDataProvider> updatableSortedDataProvider = dbObject == null
                                                     ? MediaFileProvider.GetSortedPhotosMedia(sortDescriptors, filter, folderSettings)
                                                     : MediaFileProvider.GetSortedPhotosMediaLinkedToObject(sortDescriptors, dbObject.ID, dbObject.Table.LinkTableID, filter, folderSettings);
            return updatableSortedDataProvider.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.Faulted) //If Exception occured
                {
                    // Throwing the inner exception makes the returned task fault with the
                    // provider's own exception, so an awaiting caller sees it without an extra
                    // AggregateException layer.
                    throw t.Exception.InnerException;
                }
                // The list rebuilds media objects from provider rows through Get and GetCached,
                // and reports errors to the notifier returned by GetExceptionNotifyee.
                return (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
            });
        }

        /// <summary>
        /// Same flow as GetSortedPhotosMedia, but it calls the provider's stories queries.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedStoriesMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.All, FolderSettings? folderSettings = null)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            Task<IUpdatableSortedDataProvider> updatableSortedDataProvider = dbObject == null
                                                     ? MediaFileProvider.GetSortedStoriesMedia(sortDescriptors, filter, folderSettings)
                                                     : MediaFileProvider.GetSortedStoriesMediaLinkedToObject(sortDescriptors, dbObject.ID, dbObject.Table.LinkTableID, filter, folderSettings);
            return updatableSortedDataProvider.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.Faulted) //If Exception occured
                {
                    throw t.Exception.InnerException;
                }
                return (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
            });
        }

        /// <summary>
        /// Return sorted photo medias sorted by given <paramref name="sortOrder"/>.
        /// If <paramref name="dataObject"/> is a fact, then the returned IDs include DISTINCT media-id linked to given fact,media-ids linked to person-media relation,media-ids linked to all sources-media relation.
        /// If <paramref name="dataObject"/> is a relationship fact, then the returned IDs include DISTINCT media-ids linked to relationship, media-ids linked to given relationship-fact, media-ids linked to source-media relation
        /// If <paramref name="dataObject"/> is a person, then the returned IDs include DISTINCT media-ids linked to person, media-ids linked to person-media relation, media-ids linked to all facts-media relation, media-ids linked to all source-media relation
        /// If <paramref name="dataObject"/> is a relationship, then the returned IDs include all DISTINCT media-ids of relationship,media-ids of relationship-facts media-ids of source-media relationship
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        public Task<IDbUpdatableMediaSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder, IDbDataObject dataObject = null, MediaFileFilter filter = MediaFileFilter.All, bool isAscending = true, FolderSettings? folderSettings = null)
        {
            // Dispatches in this order: no object gives all media, a tag gives media carrying that
            // tag, a master source gives its media, and anything else gives media linked through
            // its link table. The tag test comes first, and the master-source query is not passed
            // the filter.
            var sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            Task<IUpdatableSortedDataProvider> updatableSortedDataProvider =
                dataObject == null
                ? MediaFileProvider.GetSorted(sortDescriptors, filter, folderSettings)
                : (dataObject is IDbTag)
                ? MediaFileProvider.GetSortedMediaLinkedToTag(sortDescriptors, ((IDbTag)dataObject).ID, filter, folderSettings)
                : dataObject is IDbMasterSource
                ? MediaFileProvider.GetSortedMediaIDsLinkedToMasterSource(sortDescriptors, dataObject.ID, folderSettings)
                : MediaFileProvider.GetSorted(sortDescriptors, dataObject.ID, dataObject.Table.LinkTableID, filter, folderSettings);

            return updatableSortedDataProvider.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.Faulted) //If Exception occured
                {
                    throw t.Exception.InnerException;
                }
                return (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
            });
        }

        /// <summary>
        /// Chooses among four queries: tag and object, tag only, object only, or neither. The
        /// object-only case uses the deep "all media linked" query and is passed neither filter nor
        /// folderSettings.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedMediaWithTagAndLinkedToObject(MediaFileSortOrder sortOrder, IDbTag tag = null, IDbDataObject dbObject = null, MediaFileFilter filter = MediaFileFilter.All, bool isAscending = true, FolderSettings? folderSettings = null)
        {
            var sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            Task<IUpdatableSortedDataProvider> updatableSortedDataProvider =
                tag != null
                ? dbObject != null
                ? MediaFileProvider.GetSortedMediaWithTagAndLinkedToObject(sortDescriptors, tag.ID, dbObject.ID, dbObject.Table.LinkTableID, filter, folderSettings)
                : MediaFileProvider.GetSortedMediaLinkedToTag(sortDescriptors, tag.ID, filter, folderSettings)
                : dbObject != null
                ? MediaFileProvider.GetSortedAllMediaIDsLinkedToObject(sortDescriptors, dbObject.ID, dbObject.Table.LinkTableID)
                : MediaFileProvider.GetSorted(sortDescriptors, filter, folderSettings);

            return updatableSortedDataProvider.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.Faulted) //If Exception occured
                {
                    throw t.Exception.InnerException;
                }
                return (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
            });
        }

        /// <summary>
        /// deep selects every media linked to the object, by the provider's own rules, and ignores
        /// filter. Shallow uses the direct-link query with filter. dbDataObject must be non-null in
        /// both cases.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedAllMediaForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject, MediaFileFilter filter = MediaFileFilter.All, bool isAscending = true, bool deep = true, FolderSettings? folderSettings = null)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);
            
            Task<IUpdatableSortedDataProvider> updatableSortedDataProvider = deep ?
                  MediaFileProvider.GetSortedAllMediaIDsLinkedToObject(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID, folderSettings)
                : MediaFileProvider.GetSorted(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID, filter, folderSettings);

            return updatableSortedDataProvider.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.Faulted) //If Exception occured
                {
                    throw t.Exception.InnerException;
                }
                return (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
            });
        }

        /// <summary>
        /// FileOrder always comes first, and the chosen column breaks ties. isAscending applies to
        /// both. For example, Caption with isAscending false gives FileOrder descending, then
        /// FileCaption descending. Any sort order other than Caption or FileName throws
        /// NotImplementedException.
        /// </summary>
        private static IEnumerable<SortDescriptor> GetSortDecriptorsBySortOrder(MediaFileSortOrder sortOrder, bool isAscending = true)
        {
            SortDescriptor sortDescriptor;
            switch (sortOrder)
            {
                case MediaFileSortOrder.Caption:
                    sortDescriptor = new SortDescriptor("FileCaption", isAscending, SortDescriptorSortOrder.SdCommon);
                    break;
                case MediaFileSortOrder.FileName:
                    // File names use the SdPath ordering, while captions and FileOrder use
                    // SdCommon.
                    sortDescriptor = new SortDescriptor("FileName", isAscending, SortDescriptorSortOrder.SdPath);
                    break;
                default:
                    throw new NotImplementedException("Non-implemented getter for the passed sort order is required: " + sortOrder.ToString());
            }
            var sortDescriptorOrder = new SortDescriptor("FileOrder", isAscending, SortDescriptorSortOrder.SdCommon);
            return new SortDescriptor[] { sortDescriptorOrder, sortDescriptor };
        }

        public IEnumerable<IDbMediaFile> EnumerateAllObjects()
        {
            // Lazy: each provider row is wrapped through Get only as the caller enumerates.
            return new DbObjectsEnumerable<IDbMediaFile>(DataProvider.EnumerateAllObjects(), Get<IDbMediaFile>);
        }

        public Task<IDbUpdatableMediaSortedList> GetSortedUncategorizedMedia(MediaFileSortOrder sortOrder,
                                                                                             bool isAscending = true,
                                                                                             MediaFileFilter filter = MediaFileFilter.All,
                                                                                             FolderSettings? folderSettings = null)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            // The throw expression inside the conditional rethrows a provider failure. Otherwise
            // the result is wrapped like the other sorted lists.
            return MediaFileProvider.GetSortedUncategorizedMedia(sortDescriptors, filter, folderSettings)
                                              .ContinueWith(t =>
                                              {
                                                  return t.Status == TaskStatus.Faulted ?
                                                        throw t.Exception.InnerException :
                                                        (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
                                              });
        }

        /// <summary>
        /// Takes a single descriptor, so this list gets no FileOrder key in front of its sort
        /// column.
        /// </summary>
        private Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedMedia(SortDescriptor sortDescriptor, int linkTableId, FolderSettings? folderSettings = null)
        {
            return MediaFileProvider.GetSortedUnlinkedMedia(new[] { sortDescriptor }, linkTableId, folderSettings)
                                              .ContinueWith(t =>
                                              {
                                                  return t.Status == TaskStatus.Faulted ?
                                                        throw t.Exception.InnerException :
                                                        (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
                                              });
        }

        /// <summary>
        /// Returns media not linked to any master source, sorted and filtered like the other lists.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedMasterSourceMedia(MediaFileSortOrder sortOrder, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.All, FolderSettings? folderSettings = null)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            return MediaFileProvider.GetSortedMediaIDsNotLinkedToMasterSources(sortDescriptors, filter, folderSettings)
                                              .ContinueWith(t =>
                                              {
                                                  return t.Status == TaskStatus.Faulted ?
                                                        throw t.Exception.InnerException :
                                                        (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
                                              });
        }

        /// <summary>
        /// Returns media not linked to any person, sorted and filtered like the other lists.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedPersonMedia(MediaFileSortOrder sortOrder, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.All, FolderSettings? folderSettings = null)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            return MediaFileProvider.GetSortedMediaIDsNotLinkedToPersons(sortDescriptors, filter, folderSettings)
                                              .ContinueWith(t =>
                                              {
                                                  return t.Status == TaskStatus.Faulted ?
                                                        throw t.Exception.InnerException :
                                                        (IDbUpdatableMediaSortedList)new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached), GetExceptionNotifyee());
                                              });
        }


        /// <summary>
        /// Execute  the passed action for each media with the sql clause
        /// </summary>
        /// <param name="action"></param>
        /// <param name="sqlFilter"></param>
        /// <param name="parameters">the parameters for the sql</param>
        public void FilterAndProcess(Action<IDbMediaFile> action, string sqlFilter, params object[] parameters)
        {
            // A null sqlFilter, as the person-link properties pass, visits every media record.
            FilterAndProcess<IDbMediaFile>(action, sqlFilter, parameters);
        }

        public IList<IDbMediaFile> GetAll()
        {
            return GetAll<IDbMediaFile>();
        }

        /// <summary>
        /// Converts each long ID to int. Unavailable data gives an empty list.
        /// </summary>
        public IList<int> GetAllIDs()
        {
            try
            {
                return MediaFileProvider.GetAllIDs().Select(c => (int)c).ToList();
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
                return new List<int>();
            }
        }

        public IList<System.Tuple<int, string, string>> GetMediaInfoForSpellCheck()
        {
            try
            {
                // Only the ID is narrowed to int. The two strings pass through unchanged.
                // Unavailable data gives an empty list.
                return MediaFileProvider.GetMediaInfoForSpellCheck().Select(x => new System.Tuple<int, string, string>((int)x.Item1, x.Item2, x.Item3)).ToList();
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
                return new List<System.Tuple<int, string, string>>();
            }
        }

        public IEnumerable<long> GetMediaIdsByWatermarkID(long wmID)
        {
            IEnumerable<long> idsList = null;
            try
            {
                // Returns the provider's sequence as it is, or an empty sequence when the data is
                // unavailable.
                idsList = MediaFileProvider.GetMediaIdsByWatermarkID(wmID);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
                idsList = Enumerable.Empty<long>();
            }

            return idsList;
        }

        public IList<IDbMediaFile> GetMediaByParentID(long parentId)
        {
            string filter = "ParentID = ?";
            // Matches ParentID exactly. CreateMediaFile stores ParentID from mediaData, and its
            // placeholder records use 0.
            return GetObjectsByFilter<IDbMediaFile>(filter, parentId);
        }

        public IList<IDbMediaFile> GetMediaByFileCaption(string caption, bool contains = false)
        {
            string filter = contains
                ? "FileCaption LIKE ?"
                : "FileCaption = ?";

            // In contains mode, the caption is wrapped in % for LIKE. For example, "Smith" becomes
            // "%Smith%", and any % or _ inside the caption also act as wildcards.
            return GetObjectsByFilter<IDbMediaFile>(filter, contains ? "%" + caption + "%" : caption);
        }

        public IMediaHashService GetHashService(int id)
        {
            var mediaFiles = _mediaFileProvider;
            // With no provider there is no service, and the method returns null rather than
            // throwing.
            if (mediaFiles == null)
                return null;

            // The provider's service is built for this ID and the current MediaDirectory, then
            // wrapped in the NextDB hash service.
            var idoHashService = mediaFiles.GetHashService(id, NextDB.MediaDirectory);
            return new NextDbMediaHashService(idoHashService);
        }

        public IMediaPathService GetPathService(int id)
        {
            var mediaFiles = _mediaFileProvider;
            if (mediaFiles == null)
                return null;

            // Same pattern as GetHashService, but it wraps the provider's path service.
            var pathService = mediaFiles.GetPathService(id, NextDB.MediaDirectory);
            return new NextDbMediaPathService(pathService);
        }

        public HashSet<int> GetDefaultFoldersIdsFromDefaultName(string defaultName)
        {
            HashSet<int> idsList = null;
            try
            {
                idsList = MediaFileProvider.GetDefaultFoldersIdsFromDefaultName(defaultName);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            // A null result or unavailable data gives an empty set.
            return idsList ?? new HashSet<int>();
        }

        public IList<int> GetRelatedMediaFilesIds(int personId)
        {
            // The empty list is kept only when the provider call throws. A null from the provider
            // is returned as null.
            IList<int> mediaFilesIds = new List<int>();

            try
            {
                mediaFilesIds = MediaFileProvider.GetRelatedMediaFilesIds(personId);
            }
            catch (DataObjectProvider.DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            return mediaFilesIds;
        }

        public long GetMediaFileIdByPID(string pid)
        {
            string filter = "PID = ?";
            // Matches PID exactly. Records created without a valid PID hold an empty string there.
            return GetObjectIdByFilter(filter, pid);
        }

        #endregion
    }
}
