using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils.Media;
using NextDbUtil = VELBELIO.Data.NextDB.NextDbUtil;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Media files and folders (the MediaFile table; a folder has no file name). A file in the
    /// media directory is stored as "~\" and its path inside; the path and hash services of a file
    /// turn that into a path under the directory they are given.
    /// </summary>
    public class SQLiteMediaFileProvider : SQLiteDataObjectProvider, IMediaFileProvider
    {
        private const int MediaFileTable = (int)VELBELIO.Data.NextDB.NextDbUtil.TableID.MediaFile;

        public SQLiteMediaFileProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)VELBELIO.Data.NextDB.NextDbUtil.MediaFile).Table)
        {
        }

        /// <summary>Media files linked to the object in link order; private links and files only with includePrivate.</summary>
        public IList<long> GetMediaFilesIdsLinkedToObject(int objectId, int linkTableId, bool includePrivate)
        {
            return QueryIds("SELECT l.MediaFileID FROM MediaLink AS l JOIN MediaFile AS m ON m.ID = l.MediaFileID WHERE l.LinkID = ? AND l.LinkTableID = ?" +
                (includePrivate ? string.Empty : " AND IFNULL(l.Private, 0) = 0 AND IFNULL(m.IsPrivate, 0) = 0") + " ORDER BY l.FileOrder, l.ID", objectId, linkTableId);
        }

        public IList<IDataObject> GetMediaFilesLinkedToObject(int objectId, int linkTableId)
        {
            return QueryObjectsSql("SELECT " + SelectList("m") + " FROM MediaFile AS m JOIN MediaLink AS l ON l.MediaFileID = m.ID WHERE l.LinkID = ? AND l.LinkTableID = ? ORDER BY l.FileOrder, l.ID",
                objectId, linkTableId);
        }

        /// <summary>The media file the note belongs to.</summary>
        public IEnumerable<long> GetMediaIdsByNoteId(int noteId)
        {
            return NoteOwnerIds(noteId, MediaFileTable);
        }

        public IEnumerable<long> GetMediaIdsByTagId(int tagId, int limit)
        {
            return TaggedIds(tagId, MediaFileTable, limit);
        }

        /// <summary>Media files whose stored FileName is the name (a "~\" path for files in the media directory).</summary>
        public IEnumerable<long> GetMediaByFileName(string fileName)
        {
            return QueryIds("SELECT ID FROM MediaFile WHERE FileName = ? ORDER BY ID", fileName);
        }

        public IEnumerable<long> GetMediaIdsByWatermarkID(long watermarkId)
        {
            return QueryIds("SELECT ID FROM MediaFile WHERE WID = ? ORDER BY ID", watermarkId);
        }

        public IList<long> GetLinkTableObjectIDsWhichContainsMedia(int mediaFileId, int linkTableId)
        {
            return GetObjectsIDLinkedToMediaFile(mediaFileId, linkTableId);
        }

        /// <summary>Distinct media files reachable from the object (see SQLiteMediaLinkProvider).</summary>
        public long GetCountOfAllMediaLinkedToObject(int objectId, int linkTableId, CancellationToken token)
        {
            return SQLiteMediaLinkProvider.CountReachable(Storage, objectId, linkTableId, true);
        }

        public IEnumerable<Tuple<long, string, string>> GetMediaInfoForSpellCheck()
        {
            return QueryRows("SELECT ID, FileCaption, FileDescription FROM MediaFile ORDER BY ID")
                .Select(row => Tuple.Create(SQLiteValues.ToInt64(row[0]), row[1] as string, row[2] as string))
                .ToList();
        }

        /// <summary>Folders (no file name) captioned with the name.</summary>
        public HashSet<int> GetDefaultFoldersIdsFromDefaultName(string defaultName)
        {
            return new HashSet<int>(QueryIds("SELECT ID FROM MediaFile WHERE IFNULL(FileName, '') = '' AND FileCaption = ?", defaultName).Select(id => (int)id));
        }

        /// <summary>Media files reachable from the person: its own, its facts', relationships' and citations'.</summary>
        public IList<int> GetRelatedMediaFilesIds(int personId)
        {
            var parameters = new List<object>();
            string condition = SQLiteMediaLinkProvider.ReachableLinks(personId, (int)NextDbUtil.TableID.Person, parameters);
            return QueryIds("SELECT DISTINCT MediaFileID FROM MediaLink WHERE " + condition + " ORDER BY MediaFileID", parameters.ToArray()).Select(id => (int)id).ToList();
        }

        public IMediaHashService GetHashService(int mediaFileId, string mediaDirectory)
        {
            return new HashService(new PathService(this, mediaFileId, mediaDirectory));
        }

        public IMediaPathService GetPathService(int mediaFileId, string mediaDirectory)
        {
            return new PathService(this, mediaFileId, mediaDirectory);
        }

        #region Sorted lists

        // Every list sorts by the media file's columns and by FileOrder, its smallest position among
        // the links the list is about (all links for lists that are not about one object). Lists of
        // files leave folders (no file name) out; MediaFileFilter None and All keep every file, and
        // the folder settings carry nothing that narrows a list.

        public Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, null, null);
        }

        /// <summary>The object's own media files.</summary>
        public Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, DirectLinks(objectId, linkTableId), null);
        }

        public Task<IUpdatableSortedDataProvider> GetSortedPhotosMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, null, Photos);
        }

        public Task<IUpdatableSortedDataProvider> GetSortedPhotosMediaLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, DirectLinks(objectId, linkTableId), Photos);
        }

        /// <summary>Stories: files that are not images (documents, text, audio, video).</summary>
        public Task<IUpdatableSortedDataProvider> GetSortedStoriesMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, null, Stories);
        }

        public Task<IUpdatableSortedDataProvider> GetSortedStoriesMediaLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, DirectLinks(objectId, linkTableId), Stories);
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaLinkedToTag(IEnumerable<SortDescriptor> sortDescriptors, int tagId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, null, Tagged(tagId));
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaIDsLinkedToMasterSource(IEnumerable<SortDescriptor> sortDescriptors, int masterSourceId, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, ReachableLinks(masterSourceId, (int)NextDbUtil.TableID.MasterSource), null);
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaWithTagAndLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int tagId, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, ReachableLinks(objectId, linkTableId), Tagged(tagId));
        }

        /// <summary>Media files reachable from the object (see SQLiteMediaLinkProvider).</summary>
        public Task<IUpdatableSortedDataProvider> GetSortedAllMediaIDsLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, FolderSettings? folderSettings = null)
        {
            return Sorted(sortDescriptors, ReachableLinks(objectId, linkTableId), null);
        }

        /// <summary>Files with no tag.</summary>
        public Task<IUpdatableSortedDataProvider> GetSortedUncategorizedMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, null, Tuple.Create("\"MediaFile\".ID NOT IN (SELECT LinkID FROM TagLink WHERE LinkTableID = ?)", new object[] { MediaFileTable }));
        }

        /// <summary>Files linked to nothing in the table (to nothing at all when linkTableId is 0 or less).</summary>
        public Task<IUpdatableSortedDataProvider> GetSortedUnlinkedMedia(IEnumerable<SortDescriptor> sortDescriptors, int linkTableId, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, null, linkTableId > 0
                ? Tuple.Create("\"MediaFile\".ID NOT IN (SELECT MediaFileID FROM MediaLink WHERE LinkTableID = ?)", new object[] { linkTableId })
                : Tuple.Create("\"MediaFile\".ID NOT IN (SELECT MediaFileID FROM MediaLink)", new object[0]));
        }

        /// <summary>Files linked to no master source and no citation.</summary>
        public Task<IUpdatableSortedDataProvider> GetSortedMediaIDsNotLinkedToMasterSources(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            return Sorted(sortDescriptors, null, Tuple.Create("\"MediaFile\".ID NOT IN (SELECT MediaFileID FROM MediaLink WHERE LinkTableID IN (?, ?))",
                new object[] { (int)NextDbUtil.TableID.MasterSource, (int)NextDbUtil.TableID.Source }));
        }

        /// <summary>
        /// Files linked to no person, fact or relationship and to no citation of a fact (the rule of
        /// DbMediaLinkManager.MediaIDsLinkedToAnyPerson).
        /// </summary>
        public Task<IUpdatableSortedDataProvider> GetSortedMediaIDsNotLinkedToPersons(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            int fact = (int)NextDbUtil.TableID.Fact;
            return Sorted(sortDescriptors, null, Tuple.Create("\"MediaFile\".ID NOT IN (SELECT MediaFileID FROM MediaLink WHERE LinkTableID IN (?, ?, ?) " +
                "OR (LinkTableID = ? AND LinkID IN (SELECT SourceID FROM SourceLink WHERE LinkTableID = ?)))",
                new object[] { (int)NextDbUtil.TableID.Person, fact, (int)NextDbUtil.TableID.Relationship, (int)NextDbUtil.TableID.Source, fact }));
        }

        private static Tuple<string, object[]> Photos => Tuple.Create("\"MediaFile\".FileName REGEXP ?", new object[] { ImageUtils.IsImageRegEx });

        private static Tuple<string, object[]> Stories => Tuple.Create("NOT (\"MediaFile\".FileName REGEXP ?)", new object[] { ImageUtils.IsImageRegEx });

        private static Tuple<string, object[]> Tagged(int tagId)
        {
            return Tuple.Create("\"MediaFile\".ID IN (SELECT LinkID FROM TagLink WHERE TagID = ? AND LinkTableID = ?)", new object[] { tagId, MediaFileTable });
        }

        private static Tuple<string, object[]> DirectLinks(int objectId, int linkTableId)
        {
            return Tuple.Create("LinkID = ? AND LinkTableID = ?", new object[] { objectId, linkTableId });
        }

        private static Tuple<string, object[]> ReachableLinks(int objectId, int linkTableId)
        {
            var parameters = new List<object>();
            string condition = SQLiteMediaLinkProvider.ReachableLinks(objectId, linkTableId, parameters);
            return Tuple.Create(condition, parameters.ToArray());
        }

        /// <summary>
        /// Media files joined with their FileOrder among the links that match links (only linked
        /// files then; all files, FileOrder NULL when unlinked, for null), narrowed by where.
        /// </summary>
        private Task<IUpdatableSortedDataProvider> Sorted(IEnumerable<SortDescriptor> sortDescriptors, Tuple<string, object[]> links, Tuple<string, object[]> where)
        {
            string from = "\"MediaFile\" " + (links == null ? "LEFT " : string.Empty) +
                "JOIN (SELECT MediaFileID AS OrderedMediaFileID, MIN(FileOrder) AS FileOrder FROM MediaLink" + (links == null ? string.Empty : " WHERE " + links.Item1) +
                " GROUP BY MediaFileID) AS \"MediaOrder\" ON \"MediaOrder\".OrderedMediaFileID = \"MediaFile\".ID";
            var parameters = new List<object>(links == null ? new object[0] : links.Item2);
            string filter = null;
            if (where != null)
            {
                filter = where.Item1;
                parameters.AddRange(where.Item2);
            }
            if (links != null || where != null)
            {
                filter = (filter == null ? string.Empty : "(" + filter + ") AND ") + "IFNULL(\"MediaFile\".FileName, '') <> ''";
            }
            return Task.Run<IUpdatableSortedDataProvider>(() => new SQLiteSortedDataProvider(this, "\"MediaFile\".rowid", from, filter, parameters.ToArray(),
                (sortDescriptors ?? new SortDescriptor[0]).ToList()));
        }

        #endregion

        #region Hash and path services

        /// <summary>
        /// The paths of one media file: its stored FileName with a "~\" prefix (and any '\' or '/')
        /// made into a path in the media directory; it is read and written in place.
        /// </summary>
        private sealed class PathService : IMediaPathService
        {
            public PathService(SQLiteMediaFileProvider provider, int mediaFileId, string mediaDirectory)
            {
                Provider = provider;
                MediaFileId = mediaFileId;
                MediaDirectory = mediaDirectory ?? string.Empty;
            }

            public SQLiteMediaFileProvider Provider { get; }

            public int MediaFileId { get; }

            public string MediaDirectory { get; }

            /// <summary>The file's path; null when the record is missing or is a folder.</summary>
            public string GetReadPath()
            {
                string stored = Provider.QueryScalar("SELECT FileName FROM MediaFile WHERE ID = ?", MediaFileId) as string;
                if (string.IsNullOrEmpty(stored))
                {
                    return null;
                }
                return stored.StartsWith("~\\", StringComparison.Ordinal)
                    ? Path.Combine(MediaDirectory, FileUtils.GetValidatedFilePath(stored.Substring(2)))
                    : stored;
            }

            /// <summary>The same path, its folder created so the file can be written.</summary>
            public string GetWritePath()
            {
                string path = GetReadPath();
                string folder = string.IsNullOrEmpty(path) ? null : Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return path;
            }
        }

        /// <summary>
        /// The SHA-256 (hex) of a media file's content, kept in its FileHash column. Calculation is
        /// enabled until disabled and needs the file on disk; an update asked for while it is not
        /// possible, or postponed, is done when calculation is enabled again or its requirements change.
        /// </summary>
        private sealed class HashService : IMediaHashService
        {
            private readonly PathService _paths;
            private bool _enabled = true;
            private bool _pending;

            public HashService(PathService paths)
            {
                _paths = paths;
            }

            public bool IsEnabled => _enabled && File.Exists(_paths.GetReadPath() ?? string.Empty);

            public string CalculateFileHash()
            {
                return IsEnabled ? Hash(_paths.GetReadPath()) : null;
            }

            public void UpdateFileHash()
            {
                if (!IsEnabled)
                {
                    _pending = true;
                    return;
                }
                SetFileHash(Hash(_paths.GetReadPath()));
            }

            /// <summary>Stores the hash in the media file's row (the row the manager holds, when it holds one).</summary>
            public void SetFileHash(string fileHash)
            {
                IDataObject row = _paths.Provider.GetObject(_paths.MediaFileId);
                if (row == null)
                {
                    throw new DataIsNotAvailableException("No media file " + _paths.MediaFileId);
                }
                row["FileHash"] = fileHash;
                row.Save();
                _pending = false;
            }

            public bool IsEqual(string path)
            {
                string stored = _paths.Provider.QueryScalar("SELECT FileHash FROM MediaFile WHERE ID = ?", _paths.MediaFileId) as string;
                return !string.IsNullOrEmpty(stored) && File.Exists(path ?? string.Empty) && string.Equals(stored, Hash(path), StringComparison.OrdinalIgnoreCase);
            }

            public void EnableCalculation()
            {
                _enabled = true;
                OnIsEnabledRequirementsChanged();
            }

            public void DisableCalculation()
            {
                _enabled = false;
            }

            public void OnIsEnabledRequirementsChanged()
            {
                if (_pending && IsEnabled)
                {
                    UpdateFileHash();
                }
            }

            public void Postpone()
            {
                _pending = true;
            }

            private static string Hash(string path)
            {
                using (var sha = SHA256.Create())
                using (FileStream stream = File.OpenRead(path))
                {
                    return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
                }
            }
        }

        #endregion
    }
}
