using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using MyFamily.Shared;
using MyFamily.Shared.Interfaces;
using MyFamily.Shared.Windows;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for media files, covering creation, link queries and sorted views.
    /// </summary>
    public interface IDbMediaFileManager : IDbDataManager
    {
        /// <summary>
        /// Raised in addition to the save events inherited from the base contract.
        /// </summary>
        event EventHandler<DataEventArgs> MediaSaved;
        IDbMediaFile CreateMediaFile();

        /// <summary>
        /// Builds the media file from mediaData.
        /// </summary>
        IDbMediaFile CreateMediaFile(MediaData mediaData);

        IDbMediaFile Get(int id);

        IDbMediaFile InsertObject(object[] data);

        bool SaveObject(IDbMediaFile dbDO);

        bool RemoveObject(IDbMediaFile dbDO);
        IMediaFileProvider MediaFileProvider { get; }
        /// <summary>
        /// Returns a list of media not linked to any person.
        /// </summary>
        IList<IDbMediaFile> MediaNotLinkedToAnyPerson { get; }

        /// <summary>
        /// Returns a list of media directly linked to people.
        /// </summary>
        IList<IDbMediaFile> MediaLinkedToAnyPerson { get; }

        /// <summary>
        /// Returns a list of media not linked to any source.
        /// </summary>
        IList<IDbMediaFile> MediaNotLinkedToAnySource { get; }

        /// <summary>
        /// Returns a list of media directly linked to sources.
        /// </summary>
        IList<IDbMediaFile> MediaLinkedToAnySource { get; }

        /// <summary>
        /// Creates the media file and links it to dataObject at the given order position.
        /// </summary>
        IDbMediaFile CreateMediaFile(IDbDataObject dataObject, int order);
        /// <summary>
        /// Like the overload above, but the media file is built from mediaData.
        /// </summary>
        IDbMediaFile CreateMediaFile(IDbDataObject dataObject, MediaData mediaData, Int32 order);

        /// <summary>
        /// Loads the media file objects; GetMediaFilesIds returns ids only.
        /// </summary>
        IList<IDbMediaFile> GetMediaFiles(IDbDataObject dataObject);
        /// <summary>
        /// Optimization version which just provides the media IDs and not load the media into memory.
        /// NOTE: Also filters up the IDbDataObject links where IsProblem == 0.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="includePrivate"></param>
        /// <returns></returns>
        IList<long> GetMediaFilesIds(IDbDataObject dataObject, bool includePrivate);

        /// <summary>
        /// Counts only the media directly linked to dataObject; GetCountOfAllMediaLinkedToObject
        /// also counts media reached through link objects.
        /// </summary>
        int GetMediaFilesCount(IDbDataObject dataObject);
        /// <summary>
        /// Counts all media files in the database, linked or not.
        /// </summary>
        int MediaCount { get; }

        /// <summary>
        /// Get a count of the total number of link objects and the IDbMedia objects directly linked to it.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        long GetCountOfAllMediaLinkedToObject(IDbDataObject dataObject);

        /// <summary>
        /// Return a list of link object row IDs (not ID) which contains the media file directly associated with it.
        /// What the row ID is varies depnding on the link object linktype being passed in.
        /// </summary>
        /// <param name="mediaFileID"></param>
        /// <param name="linkTableID"></param>
        /// <returns></returns>
        IList<int> GetLinkTableObjectIDsWhichContainsMedia(int mediaFileID, int linkTableID);

        /// <summary>
        /// Returns a task, so callers must await it or observe its result. With dataObject null the
        /// list is not limited to one object.
        /// </summary>
        Task<IDbUpdatableMediaSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder, IDbDataObject dataObject = null, bool isImageOnly = false, bool isAscending = true);
        /// <summary>
        /// Limits the list to photos; pass a null dbObject to include every object.
        /// </summary>
        Task<IDbUpdatableMediaSortedList> GetSortedPhotosMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true);
        /// <summary>
        /// Limits the list to stories; pass a null dbObject to include every object.
        /// </summary>
        Task<IDbUpdatableMediaSortedList> GetSortedStoriesMedia(MediaFileSortOrder sortOrder, IDbDataObject dbObject = null, bool isAscending = true);
        /// <summary>
        /// A null tag or a null dbObject removes that filter.
        /// </summary>
        Task<IDbUpdatableMediaSortedList> GetSortedMediaWithTagAndLinkedToObject(MediaFileSortOrder sortOrder, IDbTag tag = null, IDbDataObject dbObject = null, bool isImageOnly = false, bool isAscending = true);

        /// <summary>
        /// Gets a sorted list of specific media for an object where the object is deep linked
        /// </summary>
        /// <param name="dbDataObject"></param>
        /// <param name="isImageOnly"> do we just want images or both images and stories</param>
        /// <returns></returns>
        Task<IDbUpdatableMediaSortedList> GetSortedAllMediaForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject, bool isImageOnly = false, bool isAscending = true, bool deep = true);

        /// <summary>
        /// Method to return just the media not linked to any object or with a category assigned
        /// </summary>
        /// <param name="sortOrder"></param>
        /// <param name="isImageOnly"></param>
        /// <param name="isAscending"></param>
        /// <returns></returns>
        Task<IDbUpdatableMediaSortedList> GetSortedUncategorizedMedia(MediaFileSortOrder sortOrder, bool isAscending = true);

        /// <summary>
        /// Method to return just the media not linked to any object or with a category assigned
        /// </summary>
        /// <param name="sortOrder"></param>
        /// <param name="isImageOnly"></param>
        /// <param name="isAscending"></param>
        /// <returns></returns>
        Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedMasterSourceMedia(MediaFileSortOrder sortOrder, bool isAscending = true);

        /// <summary>
        /// Method to return just the media not linked to any object or with a category assigned
        /// </summary>
        /// <param name="sortOrder"></param>
        /// <param name="isImageOnly"></param>
        /// <param name="isAscending"></param>
        /// <returns></returns>
        Task<IDbUpdatableMediaSortedList> GetSortedUnlinkedPersonMedia(MediaFileSortOrder sortOrder, bool isAscending = true);

        /// <summary>
        /// Yields media files one at a time instead of loading them all.
        /// </summary>
        IEnumerable<IDbMediaFile> EnumerateAllObjects();

        /// <summary>
        /// Filters database table by sql filter, and executes the action on the filtered media.
        /// </summary>
        /// <param name="action">The action that will be executed on the media</param>
        /// <param name="sqlFilter">string representing an sql filter on this database table</param>
        /// <param name="parameters">parameters to select filter string, if any</param>
        void FilterAndProcess(Action<IDbMediaFile> action, string sqlFilter, params object[] parameters);

        /// <summary>
        /// Use with caution this loads all the IDbMediaFile in memory.
        /// </summary>
        /// <returns></returns>
        IList<IDbMediaFile> GetAll();
        /// <summary>
        /// Returns ids only, a lighter alternative to GetAll.
        /// </summary>
        IList<int> GetAllIDs();
    }
}
