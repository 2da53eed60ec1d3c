/*
 * Declares the contract for a manager of media files and folders. It covers creation, either
 * standalone, from MediaData or tied to a data object with an order, plus lookup, raw insert, save
 * and remove. Queries cover linkage to persons and sources, counts and lookups by note, tag,
 * watermark, parent, caption, file name or PID. A family of asynchronous sorted-list builders
 * shares one parameter shape of sort order, optional object, MediaFileFilter, direction and
 * nullable FolderSettings. It also implements IDbManagerMediaServiceProvider, and MediaSaved
 * reports saves.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Providers;
using MediaFileInfo = VELBELIO.Data.DF.DataObjectProvider.MediaFileInfo;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>
	/// Adds IDbManagerMediaServiceProvider on top of IDbDataManager, so implementers supply both.
	/// </summary>
	public interface IDbMediaFileManager : IDbDataManager, IDbManagerMediaServiceProvider
	{
		event EventHandler<DataEventArgs> MediaSaved;
		IDbMediaFile CreateMediaFile();
		IDbMediaFile CreateMediaFile(MediaData mediaData);
		IDbMediaFile Get(int id);
		/// <summary>
		/// Folders are created through the same IDbMediaFile type as files.
		/// </summary>
		IDbMediaFile CreateMediaFolder(string caption);
		IDbMediaFile InsertObject(object[] data);
		bool SaveObject(IDbMediaFile dbDO);
		bool RemoveObject(IDbMediaFile dbDO);
		IMediaFileProvider MediaFileProvider { get; }
		/// <summary>
		/// These four linkage lists are properties, so each read goes through the implementation's
		/// getter.
		/// </summary>
		IList<IDbMediaFile> MediaNotLinkedToAnyPerson { get; }
		IList<IDbMediaFile> MediaLinkedToAnyPerson { get; }
		IList<IDbMediaFile> MediaNotLinkedToAnySource { get; }
		IList<IDbMediaFile> MediaLinkedToAnySource { get; }
		/// <summary>
		/// The order argument is required whenever media is created against a data object.
		/// </summary>
		IDbMediaFile CreateMediaFile(IDbDataObject dataObject, int order);
		IDbMediaFile CreateMediaFile(IDbDataObject dataObject, MediaData mediaData, int order);
		IList<IDbMediaFile> GetMediaFiles(IDbDataObject dataObject);
		/// <summary>
		/// includePrivate has no default, so callers must decide whether private media is counted.
		/// </summary>
		IList<long> GetMediaFilesIds(IDbDataObject dataObject, bool includePrivate);
		int GetMediaFilesCount(IDbDataObject dataObject);
		int MediaCount { get; }
		bool HasItems { get; }
		bool HasItemsWithTagId(int tagId);
		bool HasImages { get; }
		/// <summary>
		/// Takes a CancellationToken and returns long. The person variant below takes no token.
		/// </summary>
		long GetCountOfAllMediaLinkedToObject(IDbDataObject dataObject, CancellationToken token);
		long GetCachedCountOfAllMediaLinkedToPerson(IDbPerson person);
		IList<int> GetLinkTableObjectIDsWhichContainsMedia(int mediaFileID, int linkTableID);
		/// <summary>
		/// Most sorted-list builders default dataObject or dbObject to null, the filter to
		/// MediaFileFilter.None and isAscending to true. The default parameter order is not the
		/// same across them, so named arguments avoid mixing up positional ones.
		/// </summary>
		Task<IDbUpdatableMediaSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder, IDbDataObject dataObject = null, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, FolderSettings? folderSettings = null);
		Task<IDbUpdatableMediaSortedList> GetSortedPhotosMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.None, FolderSettings? folderSettings = null);
		Task<IDbUpdatableMediaSortedList> GetSortedStoriesMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.None, FolderSettings? folderSettings = null);
		Task<IDbUpdatableMediaSortedList> GetSortedMediaWithTagAndLinkedToObject(MediaFileSortOrder sortOrder, IDbTag tag = null, IDbDataObject dbObject = null, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, FolderSettings? folderSettings = null);
		/// <summary>
		/// Here dbDataObject is required, and deep defaults to true.
		/// </summary>
		Task<IDbUpdatableMediaSortedList> GetSortedAllMediaForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool deep = true, FolderSettings? folderSettings = null);
		Task<IDbUpdatableMediaSortedList> GetSortedUncategorizedMedia(MediaFileSortOrder sortOrder, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.None, FolderSettings? folderSettings = null);
		Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedMasterSourceMedia(MediaFileSortOrder sortOrder, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.None, FolderSettings? folderSettings = null);
		Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedPersonMedia(MediaFileSortOrder sortOrder, bool isAscending = true, MediaFileFilter filter = MediaFileFilter.None, FolderSettings? folderSettings = null);
		IEnumerable<IDbMediaFile> EnumerateAllObjects();
		void FilterAndProcess(Action<IDbMediaFile> action, string sqlFilter, params object[] parameters);
		IList<IDbMediaFile> GetAll();
		IList<int> GetAllIDs();
		/// <summary>
		/// ignoreCase has no default.
		/// </summary>
		long GetMediaFileIdByFileName(string fileName, bool ignoreCase);
		IEnumerable<int> GetMediaIdsByNoteId(int noteId);
		IEnumerable<int> GetMediaIdsByTagId(int tagId);
		IEnumerable<int> GetMediaByFileName(string fileName);
		IEnumerable<long> GetMediaIdsByWatermarkID(long wmID);
		IList<IDbMediaFile> GetMediaByParentID(long parentId);
		/// <summary>
		/// contains defaults to false.
		/// </summary>
		IList<IDbMediaFile> GetMediaByFileCaption(string caption, bool contains = false);
		HashSet<int> GetDefaultFoldersIdsFromDefaultName(string defaultName);
		IList<int> GetRelatedMediaFilesIds(int personId);
		/// <summary>
		/// Returns a long ID for a string PID.
		/// </summary>
		long GetMediaFileIdByPID(string pid);
	}
}
