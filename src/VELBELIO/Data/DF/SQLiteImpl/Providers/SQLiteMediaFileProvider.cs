using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils.Media;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Media files and folders (the MediaFile table).</summary>
    public class SQLiteMediaFileProvider : SQLiteDataObjectProvider, IMediaFileProvider
    {
        public SQLiteMediaFileProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)VELBELIO.Data.NextDB.NextDbUtil.MediaFile).Table)
        {
        }

        #region Pending

        public IEnumerable<long> GetAllIDs()
        {
            throw new NotImplementedException();
        }

        public IList<long> GetMediaFilesIdsLinkedToObject(int objectId, int linkTableId, bool includePrivate)
        {
            throw new NotImplementedException();
        }

        public IList<IDataObject> GetMediaFilesLinkedToObject(int objectId, int linkTableId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetMediaIdsByNoteId(int noteId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetMediaIdsByTagId(int tagId, int limit)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetMediaByFileName(string fileName)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetMediaIdsByWatermarkID(long watermarkId)
        {
            throw new NotImplementedException();
        }

        public IList<long> GetLinkTableObjectIDsWhichContainsMedia(int mediaFileId, int linkTableId)
        {
            throw new NotImplementedException();
        }

        public long GetCountOfAllMediaLinkedToObject(int objectId, int linkTableId, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, string, string>> GetMediaInfoForSpellCheck()
        {
            throw new NotImplementedException();
        }

        public HashSet<int> GetDefaultFoldersIdsFromDefaultName(string defaultName)
        {
            throw new NotImplementedException();
        }

        public IList<int> GetRelatedMediaFilesIds(int personId)
        {
            throw new NotImplementedException();
        }

        public IMediaHashService GetHashService(int mediaFileId, string mediaDirectory)
        {
            throw new NotImplementedException();
        }

        public IMediaPathService GetPathService(int mediaFileId, string mediaDirectory)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedPhotosMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedPhotosMediaLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedStoriesMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedStoriesMediaLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaLinkedToTag(IEnumerable<SortDescriptor> sortDescriptors, int tagId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaIDsLinkedToMasterSource(IEnumerable<SortDescriptor> sortDescriptors, int masterSourceId, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaWithTagAndLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int tagId, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedAllMediaIDsLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, FolderSettings? folderSettings = null)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedUncategorizedMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedUnlinkedMedia(IEnumerable<SortDescriptor> sortDescriptors, int linkTableId, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaIDsNotLinkedToMasterSources(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaIDsNotLinkedToPersons(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
