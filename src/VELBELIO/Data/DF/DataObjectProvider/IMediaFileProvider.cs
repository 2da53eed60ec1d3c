/*
 * Declares MediaFile table queries on top of the generic provider: id lookups by link, note, tag,
 * file name and watermark, counts, spell-check text, per-file hash and path services, and a family
 * of sorted views. Every sorted variant returns a Task of IUpdatableSortedDataProvider and takes
 * sort descriptors plus a nullable FolderSettings. Most also take a MediaFileFilter. The
 * object-scoped ones identify the owner by objectId together with linkTableId, the same pair the
 * plain lookups use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils.Media;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the MediaFile table.</summary>
    public interface IMediaFileProvider : IDataObjectProvider
    {
        IEnumerable<long> GetAllIDs();
        /// <summary>
        /// Returns ids only and takes an includePrivate switch; GetMediaFilesLinkedToObject below
        /// returns the rows themselves and has no such switch.
        /// </summary>
        IList<long> GetMediaFilesIdsLinkedToObject(int objectId, int linkTableId, bool includePrivate);
        IList<IDataObject> GetMediaFilesLinkedToObject(int objectId, int linkTableId);
        IEnumerable<long> GetMediaIdsByNoteId(int noteId);
        /// <summary>Ids of media tagged with <paramref name="tagId"/>; at most <paramref name="limit"/> when it is positive.</summary>
        IEnumerable<long> GetMediaIdsByTagId(int tagId, int limit);
        IEnumerable<long> GetMediaByFileName(string fileName);
        IEnumerable<long> GetMediaIdsByWatermarkID(long watermarkId);
        /// <summary>Ids of the objects of one table that are linked to the media file.</summary>
        IList<long> GetLinkTableObjectIDsWhichContainsMedia(int mediaFileId, int linkTableId);
        /// <summary>
        /// Synchronous, returning the count directly, while still accepting a token for
        /// cancellation.
        /// </summary>
        long GetCountOfAllMediaLinkedToObject(int objectId, int linkTableId, CancellationToken token);
        /// <summary>(ID, FileCaption, Description) of every media file.</summary>
        IEnumerable<Tuple<long, string, string>> GetMediaInfoForSpellCheck();
        HashSet<int> GetDefaultFoldersIdsFromDefaultName(string defaultName);
        IList<int> GetRelatedMediaFilesIds(int personId);
        /// <summary>
        /// Both services are requested per media file with a caller-supplied mediaDirectory, so the
        /// directory is passed on every call.
        /// </summary>
        IMediaHashService GetHashService(int mediaFileId, string mediaDirectory);
        IMediaPathService GetPathService(int mediaFileId, string mediaDirectory);

        /// <summary>
        /// Overloads the inherited GetSorted(IEnumerable&lt;SortDescriptor&gt;) with a
        /// MediaFileFilter and folder settings; the next overload adds objectId and linkTableId to
        /// narrow to one owner.
        /// </summary>
        Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings);
        Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings);
        /// <summary>
        /// The photo and story variants each come in a general form and one scoped to an object by
        /// objectId and linkTableId.
        /// </summary>
        Task<IUpdatableSortedDataProvider> GetSortedPhotosMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings);
        Task<IUpdatableSortedDataProvider> GetSortedPhotosMediaLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings);
        Task<IUpdatableSortedDataProvider> GetSortedStoriesMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings);
        Task<IUpdatableSortedDataProvider> GetSortedStoriesMediaLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings);
        Task<IUpdatableSortedDataProvider> GetSortedMediaLinkedToTag(IEnumerable<SortDescriptor> sortDescriptors, int tagId, MediaFileFilter filter, FolderSettings? folderSettings);
        /// <summary>
        /// Takes a master source id and, unlike most neighbours, no MediaFileFilter.
        /// </summary>
        Task<IUpdatableSortedDataProvider> GetSortedMediaIDsLinkedToMasterSource(IEnumerable<SortDescriptor> sortDescriptors, int masterSourceId, FolderSettings? folderSettings);
        Task<IUpdatableSortedDataProvider> GetSortedMediaWithTagAndLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int tagId, int objectId, int linkTableId, MediaFileFilter filter, FolderSettings? folderSettings);
        /// <summary>All media reachable from the object: its own links and those of its facts and citations.</summary>
        Task<IUpdatableSortedDataProvider> GetSortedAllMediaIDsLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, FolderSettings? folderSettings = null);
        Task<IUpdatableSortedDataProvider> GetSortedUncategorizedMedia(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings);
        /// <summary>
        /// Scoped by linkTableId alone, with no object id and no MediaFileFilter.
        /// </summary>
        Task<IUpdatableSortedDataProvider> GetSortedUnlinkedMedia(IEnumerable<SortDescriptor> sortDescriptors, int linkTableId, FolderSettings? folderSettings);
        /// <summary>
        /// This and the next variant select media by the absence of links, to master sources or to
        /// persons, and still accept a MediaFileFilter.
        /// </summary>
        Task<IUpdatableSortedDataProvider> GetSortedMediaIDsNotLinkedToMasterSources(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings);
        Task<IUpdatableSortedDataProvider> GetSortedMediaIDsNotLinkedToPersons(IEnumerable<SortDescriptor> sortDescriptors, MediaFileFilter filter, FolderSettings? folderSettings);
    }
}
