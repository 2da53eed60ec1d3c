/*
 * Manages media file records on top of a media file provider. It creates, fetches, saves and
 * removes them, converts them to and from MediaData, and answers questions about which media are
 * linked to people, sources, tags and other objects. Creation builds a field dictionary, inserts
 * it, and links the new file through NextDB.DbMediaLinkManager only when a target object is given.
 * Removal first walks the file's associated people, facts and sources and lowers their media
 * counters, then deletes the record. Every sorted query builds the same FileOrder-first sort key
 * pair, asks the provider for an asynchronous sorted result, and wraps it in a
 * DbSearchableMediaSortedList that resolves items through this manager's Get and GetCached.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using MyFamily.Shared.Interfaces;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Next DB Media File Manager
    /// </summary>
    public class DbMediaFileManager : DbDataManager, IDbMediaFileManager, IDbDataManager, IExtendedDbMediaFileManager
    {
        #region Private Fields

        /// <summary>
        /// Supplied once at construction and never replaced. It is returned as the base class's
        /// DataProvider and also answers every media-specific query below, so both paths reach the
        /// same store.
        /// </summary>
        IMediaFileProvider _mediaFileProvider;
        
        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Invoked from OnSaved after the base handling has run. Having any subscriber also makes
        /// HaveOnSavedToBeCalled return true.
        /// </summary>
        public event EventHandler<DataEventArgs> MediaSaved;

        #endregion Public Events

        #region Public Constructors

        /// <summary>
        /// mediaFileProvider is stored as given. Every provider-backed member dereferences it, so
        /// it must not be null.
        /// </summary>
        public DbMediaFileManager(IVelbelioDatabaseNext nextDB, IMediaFileProvider mediaFileProvider)
            : base(nextDB)
        {
            _mediaFileProvider = mediaFileProvider;
        }

        #endregion Public Constructors

        #region Protected Properties

        /// <summary>
        /// Hands the media provider to the base class under its generic interface, so base
        /// operations that go through DataProvider act on media file data.
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            get { return MediaFileProvider; }
        }

        #endregion

        #region Public Properties

        public IMediaFileProvider MediaFileProvider
        {
            get { return _mediaFileProvider; }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Supplies the media file table description from NextDbUtil to the base class.
        /// </summary>
        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.MediaFile; }
        }

        protected override Boolean HaveOnSavedToBeCalled
        {
            get 
            {
                // The second term lets a MediaSaved subscriber on its own request the OnSaved
                // call, even when the base class has no reason of its own.
                return
                    base.HaveOnSavedToBeCalled ||
                    this.MediaSaved != null;
            }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null delegate to invoke.
            var eventHandlers = this.MediaSaved;
            if (eventHandlers != null)
            {
                eventHandlers(this, e);
            }
        }
        #endregion Protected Methods

        #region IDbMediaFileManager Members

        /// <summary>
        /// Factory the base class uses to wrap a raw data object. It delegates to the typed helper,
        /// so every object this manager builds is a NextDbMediaFile bound to this manager.
        /// </summary>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbMediaFile CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbMediaFile(ido, this);
        }

        /// <summary>
        /// Used with GetCached as the accessor pair passed to every DbSearchableMediaSortedList.
        /// The cast relies on the base returning objects built by CreateDbDataObject.
        /// </summary>
        protected IDbMediaFile Get(IDataObject ido)
        {
            return (IDbMediaFile)base.Get(ido);
        }

        /// <summary>
        /// Cache lookup by object ID. Its result is cast the same way as Get's.
        /// </summary>
        protected IDbMediaFile GetCached(int objID)
        {
            return (IDbMediaFile)base.GetCached(objID);
        }

        /// <summary>
        /// Public lookup by ID through GetDataObject. It has no handling of its own for a missing
        /// ID.
        /// </summary>
        public IDbMediaFile Get(int id)
        {
            return (IDbMediaFile)this.GetDataObject(id);
        }

        public IDbMediaFile InsertObject(object[] data)
        {
            return (IDbMediaFile)this.InsertDataObject(data);
        }

        public Boolean SaveObject(IDbMediaFile dbDO)
        {
            return this.SaveDataObject(dbDO);
        }

        /// <summary>
        /// step is added to MediaDirectlyLinkedCount on every person, fact and source the file is
        /// associated with. Each one is saved, then passed with the same step to
        /// AdjustLinkedMediaCounters. For example, a file linked to two people and one fact, with
        /// step -1, lowers three counters by one each and triggers three saves. A null file or null
        /// list entries are skipped.
        /// </summary>
        protected void AdjustMediaCounts(IDbMediaFile file, Int32 step)
        {
            if (file != null)
            {
                foreach (IDbPerson dbP in file.AssociatedPeople)
                {
                    if (dbP != null)
                    {
                        // The explicit cast requires each associated person to implement
                        // IDbMediaCounter. The same holds for facts and sources in the loops
                        // below.
                        IDbMediaCounter mp = (IDbMediaCounter)dbP;
                        if (mp != null)
                        {
                            mp.MediaDirectlyLinkedCount += step;
                        }
                        // Saving right after the increment persists the new count before the
                        // change is propagated further.
                        dbP.Save();
                        AdjustLinkedMediaCounters(mp, step);
                    }
                }
                foreach (IDbFact dbF in file.AssociatedFacts)
                {
                    if (dbF != null)
                    {
                        IDbMediaCounter mp = (IDbMediaCounter)dbF;
                        if (mp != null)
                        {
                            mp.MediaDirectlyLinkedCount += step;
                        }
                        dbF.Save();
                        AdjustLinkedMediaCounters(mp, step);
                    }
                }
                foreach (IDbSource dbS in file.AssociatedSources)
                {
                    if (dbS != null)
                    {
                        IDbMediaCounter mp = (IDbMediaCounter)dbS;
                        if (mp != null)
                        {
                            mp.MediaDirectlyLinkedCount += step;
                        }
                        dbS.Save();
                        AdjustLinkedMediaCounters(mp, step);
                    }
                }
            }
        }

        /// <summary>
        /// Counters are lowered first, while the file's associations are still read from it. The
        /// return value comes only from RemoveDataObject, so the counter changes are made whatever
        /// it returns.
        /// </summary>
        public Boolean RemoveObject(IDbMediaFile dbDO)
        {
            AdjustMediaCounts(dbDO, -1);

            return this.RemoveDataObject(dbDO);
        }

        /// <summary>
        /// Converts MediaData to IDbMediaFile
        /// </summary>
        /// <param name="dest">Destination object</param>
        /// <param name="src">Source</param>
        public IDbMediaFile InitializeDbMediaWithMedia(IDbMediaFile dest, MediaData src)
        {
            // An invalid PID is stored as an empty string. InitializeMediaDataWithDbMedia maps an
            // empty string back to (MediaID)0.
            dest.PID = src.PID.IsValid ? src.PID.ToString() : String.Empty;
            // Null text fields become empty strings, so the stored object never holds null for
            // these four fields.
            dest.Caption = src.Caption ?? String.Empty;
            dest.FileDate = src.Date ?? String.Empty;
            dest.Description = src.Description ?? String.Empty;
            dest.FileName = src.Filename ?? String.Empty;

            // The destination is saved at once, and the same instance is returned.
            dest.Save();
            return dest;
        }

        /// <summary>
        /// Converts IDbMediaFile to MediaData
        /// </summary>
        /// <param name="dest">Destination object</param>
        /// <param name="src">Source</param>
        public static MediaData InitializeMediaDataWithDbMedia(MediaData dest, IDbMediaFile src)
        {
            // Reverses InitializeDbMediaWithMedia: empty strings become null again. For example, a
            // null caption is stored as "" and read back as null.
            dest.ID = (MediaID)src.ID;
            // A non-empty PID string goes through the explicit MediaID conversion. An empty or
            // null PID yields (MediaID)0.
            dest.PID = !String.IsNullOrEmpty(src.PID) ? (MediaID)src.PID : (MediaID)0;
            dest.Caption = String.IsNullOrEmpty(src.Caption) ? null : src.Caption;
            dest.Date = String.IsNullOrEmpty(src.FileDate) ? null : src.FileDate;
            dest.Description = String.IsNullOrEmpty(src.Description) ? null : src.Description;
            dest.Filename = String.IsNullOrEmpty(src.FileName) ? null : src.FileName;

            return dest;
        }

        /// <summary>
        /// Fetches the set of media IDs linked to any person once, then visits files through
        /// FilterAndProcess with a null filter and keeps each file whose ID is not a key. Only the
        /// keys are read. Example: files 1, 2 and 3 with linked keys {2} give [1, 3].
        /// </summary>
        public IList<IDbMediaFile> MediaNotLinkedToAnyPerson
        {
            get
            {
                List<IDbMediaFile> result = new List<IDbMediaFile>();
                Dictionary<Int32, Int32> mediaIds = this.NextDB.DbMediaLinkManager.MediaIDsLinkedToAnyPerson;
                FilterAndProcess(delegate(IDbMediaFile dbMediaFile)
                {
                    Int32 id = dbMediaFile.ID;
                    if (!mediaIds.ContainsKey(id))
                    {
                        result.Add(dbMediaFile);
                    }
                }, null
                );
                return result;
            }
        }

        /// <summary>
        /// Same walk as MediaNotLinkedToAnyPerson, but it keeps the files whose ID is a key, so the
        /// two lists are complements over the visited files.
        /// </summary>
        public IList<IDbMediaFile> MediaLinkedToAnyPerson
        {
            get
            {
                List<IDbMediaFile> result = new List<IDbMediaFile>();
                Dictionary<Int32, Int32> mediaIds = this.NextDB.DbMediaLinkManager.MediaIDsLinkedToAnyPerson;
                FilterAndProcess(delegate(IDbMediaFile dbMediaFile)
                {
                    Int32 id = dbMediaFile.ID;
                    if (mediaIds.ContainsKey(id))
                    {
                        result.Add(dbMediaFile);
                    }
                }, null
                );
                return result;
            }
        }

        /// <summary>
        /// Builds a parameterized filter with one "?" per linked ID, and passes the IDs as the
        /// parameter values. For example, linked IDs [4, 9] give "ID NOT IN (?,?)" with parameters
        /// 4 and 9. A null result from GetObjectsByFilter is replaced by an empty list.
        /// </summary>
        public IList<IDbMediaFile> MediaNotLinkedToAnySource
        {
            get
            {
                IList<IDbMediaFile> result = null;
                var linkedIds = this.NextDB.DbMediaLinkManager.GetMediaIDSLinkedtoAnySource();
                var query = String.Format("ID NOT IN ({0})", String.Join(",", linkedIds.ConvertAll(id => "?")));
                result = this.GetObjectsByFilter<IDbMediaFile>(query, linkedIds.Cast<object>().ToArray());
                if (result == null)
                {
                    result = new List<IDbMediaFile>();
                }
                return result;
            }
        }

        /// <summary>
        /// Same placeholder construction as MediaNotLinkedToAnySource, using IN instead of NOT IN.
        /// For example, [4, 9] gives "ID IN (?,?)".
        /// </summary>
        public IList<IDbMediaFile> MediaLinkedToAnySource
        {
            get
            {
                IList<IDbMediaFile> result = null;
                var linkedIds = this.NextDB.DbMediaLinkManager.GetMediaIDSLinkedtoAnySource();
                var query = String.Format("ID IN ({0})", String.Join(",", linkedIds.ConvertAll(id => "?")));
                result = this.GetObjectsByFilter<IDbMediaFile>(query, linkedIds.Cast<object>().ToArray());
                if (result == null)
                {
                    result = new List<IDbMediaFile>();
                }
                return result;
            }
        }

        /// <summary>
        /// Creates new empty media file intended to be attached to a person, fact or source
        /// </summary>
        /// <returns>Newly created media file</returns>
        public IDbMediaFile CreateMediaFile()
        {
            // With no target object the order argument is never read, so -1 has no effect here.
            return CreateMediaFile(null, null, -1);
        }

        /// <summary>
        /// Creates a newly initialized media file with media given. Attaches this media to no person
        /// </summary>
        public IDbMediaFile CreateMediaFile(MediaData mediaData)
        {
            // Fills the record from mediaData but links it to nothing, because dataObject is null.
            return CreateMediaFile(null, mediaData, -1);
        }

        /// <summary>
        /// Creates a new empty media file. Attaches this media to given person fact or source
        /// </summary>
        public IDbMediaFile CreateMediaFile(IDbDataObject dataObject, Int32 order)
        {
            // Inserts an empty record and links it to dataObject at the given order.
            return CreateMediaFile(dataObject, null, order);
        }

        /// <summary>
        /// Creates a newly initialized media file with media given. Attaches this media to given person fact or source
        /// </summary>
        public IDbMediaFile CreateMediaFile(IDbDataObject dataObject, MediaData mediaData, Int32 order)
        {
            // All public creation overloads end here. The dictionary keys are the stored column
            // names handed to InsertNewDataObject.
            IDbMediaFile dbMediaFile = null;
            IDictionary<String, Object> dictionary = new Dictionary<String, Object>();
            if (mediaData != null)
            {
                String fileName = mediaData.Filename;
                // A file inside the media directory is stored relative to it, with a "~\" prefix.
                // For example, MediaDirectory "C:\Media" and file "C:\Media\a\b.jpg" give
                // "~\a\b.jpg". A file elsewhere keeps its full path. mediaData.Filename must not
                // be null here.
                if (fileName.IndexOf(this.NextDB.MediaDirectory + "\\") == 0)
                {
                    fileName = "~\\" + fileName.Substring(this.NextDB.MediaDirectory.Length + 1);
                }
                dictionary["FileName"] = fileName;
                // A missing caption falls back to the file name without its extension, taken from
                // the original path. For example, "C:\Media\a\b.jpg" gives "b".
                dictionary["FileCaption"] = String.IsNullOrEmpty(mediaData.Caption) ? Path.GetFileNameWithoutExtension(mediaData.Filename) : mediaData.Caption;
                dictionary["FileDescription"] = mediaData.Description ?? "";
                dictionary["FileDate"] = mediaData.Date ?? "";
                // The thumbnail is passed to ImageUtils.SaveThumbnail only when one is present.
                // The "as Bitmap" cast yields null for an Image that is not a Bitmap.
                dictionary["Thumbnail"] = mediaData.Thumbnail != null ? ImageUtils.SaveThumbnail(mediaData.Thumbnail as Bitmap) : null;
                // CurrentUTC is read separately for each timestamp column, so ModifiedTime,
                // CreateDate and UpdateDate come from three reads.
                dictionary["ModifiedTime"] = DateTimeProvider.Instance.CurrentUTC;
                dictionary["GUID"] = Guid.NewGuid();
                // Uses the same PID rule as InitializeDbMediaWithMedia: an invalid PID is stored
                // as an empty string.
                dictionary["PID"] = mediaData.PID.IsValid ? mediaData.PID.ToString() : "";
                dictionary["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
                dictionary["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
                dictionary["IsPrivate"] = false;
                dictionary["UID"]= "";
            }
            else
            {
                // The empty-record branch sets the same columns with empty values, except
                // Thumbnail, which is left out of the dictionary entirely.
                dictionary["FileName"] = "";
                dictionary["FileCaption"] = "";
                dictionary["FileDescription"] = "";
                dictionary["FileDate"] = "";
                dictionary["ModifiedTime"] = DateTimeProvider.Instance.CurrentUTC;
                dictionary["GUID"] = Guid.NewGuid();
                dictionary["PID"] = "";
                dictionary["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
                dictionary["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
                dictionary["IsPrivate"] = false;
                dictionary["UID"] = "";
            }

            // The record is inserted before any link is made, so the link manager receives a file
            // that already exists in the store.
            dbMediaFile = this.InsertNewDataObject<IDbMediaFile>(dictionary);
            if (dataObject != null)
            {
                // order is used only here, as the position of the new file among the target
                // object's media.
                this.NextDB.DbMediaLinkManager.AddMediaFile(dataObject, dbMediaFile, order);
            }
            return dbMediaFile;
        }

        /// <summary>
        /// dataObject.Table.LinkTableID selects the link table for the object's kind. A
        /// DataIsNotAvailableException, or a null result, yields an empty list. Any other exception
        /// propagates.
        /// </summary>
        public IList<Int64> GetMediaFilesIds(IDbDataObject dataObject, Boolean includePrivate)
        {
            IList<Int64> result = null;
            try
            {
                // dbDataObject.Table is overridden by NextDbDataObject and knows which tableId should be used
                result = MediaFileProvider.GetMediaFilesIdsLinkedToObject(dataObject.ID, dataObject.Table.LinkTableID, includePrivate);
            }
            catch (DataIsNotAvailableException)
            {
                // Do nothing
            }
            if (result == null)
            {
                result = new List<Int64>();
            }
            return result;
        }

        /// <summary>
        /// Each raw object the provider returns is resolved through Get, so the returned items are
        /// manager objects. Unavailable data or a null provider result give an empty list.
        /// </summary>
        public IList<IDbMediaFile> GetMediaFiles(IDbDataObject dataObject)
        {
            List<IDbMediaFile> result = null;
            try
            {
                // dbDataObject.Table is overridden by NextDbDataObject and knows which tableId should be used
                IList<IDataObject> ido = MediaFileProvider.GetMediaFilesLinkedToObject(dataObject.ID, dataObject.Table.LinkTableID);
                if (ido != null)
                {
                    result = ido.Select(o => Get(o)).ToList();
                }
            }
            catch (DataIsNotAvailableException)
            {
                // Do nothing
            }
            if (result == null)
            {
                result = new List<IDbMediaFile>();
            }
            return result;
        }

        /// <summary>
        /// The count is found by fetching the linked objects and taking Count. Unavailable data or
        /// a null result give 0.
        /// </summary>
        public Int32 GetMediaFilesCount(IDbDataObject dataObject)
        {
            Int32 result = 0;
            try
            {
                // dbDataObject.Table is overridden by NextDbDataObject and knows which tableId should be used
                IList<IDataObject> ido = MediaFileProvider.GetMediaFilesLinkedToObject(dataObject.ID, dataObject.Table.LinkTableID);
                if (ido != null)
                {
                    result = ido.Count;
                }
            }
            catch (DataIsNotAvailableException)
            {
                // Do nothing
            }
            return result;
        }

        /// <summary>
        /// The provider's count is narrowed to Int32 by an explicit cast.
        /// </summary>
        public Int32 MediaCount
        {
            get 
            {
                return (Int32)MediaFileProvider.GetCount();
            }
        }

        /// <summary>
        /// IDs are narrowed from Int64 to Int32. Unlike the other lookups, a null provider result
        /// is passed through as null, so callers must check for it.
        /// </summary>
        public IList<Int32> GetLinkTableObjectIDsWhichContainsMedia(Int32 mediaFileID, Int32 linkTableID)
        {
            IList<Int32> result = null;
            IList<Int64> objIDs = MediaFileProvider.GetLinkTableObjectIDsWhichContainsMedia(mediaFileID, linkTableID);

            if (objIDs != null)
            {
                result = objIDs.Select(l => (Int32)l).ToList();
            }

            return result;
        }

        /// <summary>
        /// No DataIsNotAvailableException handling here, so that exception reaches the caller.
        /// </summary>
        public Int64 GetCountOfAllMediaLinkedToObject(IDbDataObject dataObject)
        {
            return MediaFileProvider.GetCountOfAllMediaLinkedToObject(dataObject.ID, dataObject.Table.LinkTableID);
        }

        /// <summary>
        /// With a null dbObject the provider sorts all photo media. Otherwise it sorts only photo
        /// media linked to that object through its link table. The sort keys are built
        /// synchronously, so an unsupported sortOrder throws before any task exists.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedPhotosMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            return (dbObject == null ? MediaFileProvider.GetSortedPhotosMedia(sortDescriptors) : MediaFileProvider.GetSortedPhotosMediaLinkedToObject(sortDescriptors, dbObject.ID, dbObject.Table.LinkTableID))
                                                            .ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
                                                            {
                                                                // Rethrowing the antecedent's first inner exception
                                                                // makes the continuation fault with the provider's
                                                                // own exception instead of a nested
                                                                // AggregateException. Any further inner exceptions
                                                                // are dropped.
                                                                if (t.Status == TaskStatus.Faulted)
                                                                {
                                                                    throw t.Exception.InnerException;
                                                                }
                                                                // The sorted provider is wrapped with the Get and
                                                                // GetCached accessors, so list items are resolved
                                                                // lazily through this manager.
                                                                return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
                                                            });
        }

        /// <summary>
        /// Same shape as GetSortedPhotosMedia, using the provider's story queries.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedStoriesMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            return (dbObject == null ? MediaFileProvider.GetSortedStoriesMedia(sortDescriptors) : MediaFileProvider.GetSortedStoriesMediaLinkedToObject(sortDescriptors, dbObject.ID, dbObject.Table.LinkTableID))
                                                            .ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
                                                            {
                                                                if (t.Status == TaskStatus.Faulted)
                                                                {
                                                                    throw t.Exception.InnerException;
                                                                }
                                                                return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
                                                            });
        }

        /// <summary>
        /// Tags are tested before master sources. A master source uses a query that takes no
        /// isImageOnly flag, so that flag is ignored in that case. Every other object uses the
        /// generic query keyed by its link table.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder, IDbDataObject dataObject = null, bool isImageOnly = false, bool isAscending = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);
            Task<IUpdatableSortedDataProvider> sortTask;
            if (dataObject == null)
            {
                sortTask = MediaFileProvider.GetSorted(sortDescriptors, isImageOnly);
            }
            else
            {
                if (dataObject is IDbTag)
                {
                    IDbTag tag = dataObject as IDbTag;
                    sortTask = MediaFileProvider.GetSortedMediaLinkedToTag(sortDescriptors, tag.ID, isImageOnly);
                }
                else if (dataObject is IDbMasterSource)
                {
                    sortTask = MediaFileProvider.GetSortedMediaIDsLinkedToMasterSource(sortDescriptors, dataObject.ID);
                }
                else
                {
                    sortTask = MediaFileProvider.GetSorted(sortDescriptors, dataObject.ID, dataObject.Table.LinkTableID, isImageOnly);
                }
            }

            // result must not depend on dataobject, hence, it must be a dbmediafile in any case
            return sortTask.ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
            {
                if (t.Status == TaskStatus.Faulted)
                {
                    throw t.Exception.InnerException;
                }
                return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
            });

        }

        /// <summary>
        /// Chooses among four provider queries: tag and object, tag only, object only, or all
        /// media. The object-only case uses the all-media-linked query, which takes no isImageOnly,
        /// so the flag applies only in the other three cases.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedMediaWithTagAndLinkedToObject(MediaFileSortOrder sortOrder, IDbTag tag = null, IDbDataObject dbObject = null, bool isImageOnly = false, bool isAscending = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            Task<IUpdatableSortedDataProvider> sortTask;
            if (tag != null)
            {
                sortTask = dbObject != null ? MediaFileProvider.GetSortedMediaWithTagAndLinkedToObject(sortDescriptors, tag.ID, dbObject.ID, dbObject.Table.LinkTableID, isImageOnly) : 
                                              MediaFileProvider.GetSortedMediaLinkedToTag(sortDescriptors, tag.ID, isImageOnly);
            }
            else
            {
                sortTask = dbObject != null ? MediaFileProvider.GetSortedAllMediaIDsLinkedToObject(sortDescriptors, dbObject.ID, dbObject.Table.LinkTableID) :
                                              MediaFileProvider.GetSorted(sortDescriptors, isImageOnly);
            }

            return sortTask.ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
            {
                if (t.Status == TaskStatus.Faulted)
                {
                    throw t.Exception.InnerException;
                }
                return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
            });
        }

        /// <summary>
        /// With deep set, the all-media-linked query is used and isImageOnly is not passed.
        /// Otherwise the generic per-object query is used, which honors isImageOnly. dbDataObject
        /// must not be null.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedAllMediaForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject, bool isImageOnly=false, bool isAscending = true, bool deep = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);
            Task<IUpdatableSortedDataProvider> sortTask;

            if (deep)
            {
                sortTask = MediaFileProvider.GetSortedAllMediaIDsLinkedToObject(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID);

            }
            else
            {
                sortTask =
                    MediaFileProvider.GetSorted(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID,
                                                isImageOnly);
            }

            return sortTask.ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
            {
                if (t.Status == TaskStatus.Faulted)
                {
                    throw t.Exception.InnerException;
                }
                return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
            });
        }

        /// <summary>
        /// Returns FileOrder as the primary key and the chosen field as the secondary key, both in
        /// the same direction. For example, Caption descending gives [FileOrder desc, FileCaption
        /// desc]. Any other sort order throws NotImplementedException.
        /// </summary>
        private static IEnumerable<SortDescriptor> GetSortDecriptorsBySortOrder(MediaFileSortOrder sortOrder, bool isAscending = true)
        {
            SortDescriptor sortDescriptor1 = null;
            switch (sortOrder)
            {
                case MediaFileSortOrder.Caption:
                    sortDescriptor1 = new SortDescriptor("FileCaption", isAscending);
                    break;

                case MediaFileSortOrder.FileName:
                    // File names are sorted with SortAsText, unlike the caption key, which takes
                    // the default mode.
                    sortDescriptor1 = new SortDescriptor("FileName", isAscending, SortDescriptorSortOrder.SortAsText);
                    break;
                default:
                    throw new NotImplementedException("Non-implemented getter for the passed sort order is required: " + sortOrder.ToString());
            }

            SortDescriptor sortDescriptor2 = new SortDescriptor("FileOrder", isAscending);
            // FileOrder comes first, so the caption or file name only breaks ties between equal
            // FileOrder values.
            return new[] { sortDescriptor2, sortDescriptor1 };
        }

        /// <summary>
        /// The provider's enumeration is wrapped so that each raw object is resolved through
        /// Get&lt;IDbMediaFile&gt; as it is enumerated.
        /// </summary>
        public IEnumerable<IDbMediaFile> EnumerateAllObjects()
        {
            //We don't need all(private also) media files. Since all objects deleted after change privacy level here we could filter at provider level
            return new DbObjectsEnumerable<IDbMediaFile>(this.DataProvider.EnumerateAllObjects(false), this.Get<IDbMediaFile>);
        }

        #endregion

        /// <summary>
        /// Same sort key pair and continuation pattern as the other sorted queries, applied to the
        /// provider's uncategorized-media query.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedUncategorizedMedia(MediaFileSortOrder sortOrder, bool isAscending = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            return MediaFileProvider.GetSortedUncategorizedMedia(sortDescriptors)
                                                  .ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
                                                  {
                                                      if (t.Status == TaskStatus.Faulted)
                                                      {
                                                          throw t.Exception.InnerException;
                                                      }
                                                      return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
                                                  });
        }

        /// <summary>
        /// Takes one ready-made SortDescriptor, so no FileOrder key is added, and linkTableId
        /// chooses the kind of link that is tested for absence.
        /// </summary>
        private Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedMedia(SortDescriptor sortDescriptor, Int32 linkTableId)
        {
            return MediaFileProvider.GetSortedUnlinkedMedia(new[] { sortDescriptor }, linkTableId)
                                                  .ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
                                                  {
                                                      if (t.Status == TaskStatus.Faulted)
                                                      {
                                                          throw t.Exception.InnerException;
                                                      }
                                                      return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
                                                  });
        }

        /// <summary>
        /// Sorted media not linked to any master source, using the standard FileOrder-first keys.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedMasterSourceMedia(MediaFileSortOrder sortOrder, bool isAscending = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            return MediaFileProvider.GetSortedMediaIDsNotLinkedToMasterSources(sortDescriptors)
                                                  .ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
                                                  {
                                                      if (t.Status == TaskStatus.Faulted)
                                                      {
                                                          throw t.Exception.InnerException;
                                                      }
                                                      return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
                                                  });
        }

        /// <summary>
        /// Sorted media not linked to any person, using the standard FileOrder-first keys.
        /// </summary>
        public Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedPersonMedia(MediaFileSortOrder sortOrder, bool isAscending = true)
        {
            IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

            return MediaFileProvider.GetSortedMediaIDsNotLinkedToPersons(sortDescriptors)
                                                  .ContinueWith((Task<IUpdatableSortedDataProvider> t) =>
                                                  {
                                                      if (t.Status == TaskStatus.Faulted)
                                                      {
                                                          throw t.Exception.InnerException;
                                                      }
                                                      return new DbSearchableMediaSortedList(t.Result, new AccessorsDbObjectProvider<IDbMediaFile>(Get, GetCached)) as IDbUpdatableMediaSortedList;
                                                  });
        }

        /// <summary>
        /// Typed forwarder to the generic base method. The person-link properties above call it
        /// with a null filter.
        /// </summary>
        public void FilterAndProcess(Action<IDbMediaFile> action, String sqlFilter, params object[] parameters)
        {
            FilterAndProcess<IDbMediaFile>(action, sqlFilter, parameters);
        }

        public IList<IDbMediaFile> GetAll()
        {
            return GetAll<IDbMediaFile>();
        }

        /// <summary>
        /// A DataIsNotAvailableException gives an empty list. Each ID is narrowed to int.
        /// </summary>
        public IList<int> GetAllIDs()
        {
            try
            {
                return this.MediaFileProvider.GetAllIDs().Select(c => (int)c).ToList();
            }
            catch (DataIsNotAvailableException)
            {
                return new List<int>();
            }
        }

        public IList<Tuple<int, String, String>> GetMediaInfoForSpellCheck()
        {
            // Each provider tuple is copied with its first item narrowed to int and the two
            // strings kept as given.
            return this.MediaFileProvider.GetMediaInfoForSpellCheck().Select(x => new Tuple<int, String, String>((int)x.Item1, x.Item2, x.Item3)).ToList();
        }
    }
}
