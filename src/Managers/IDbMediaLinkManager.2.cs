using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for the links that join media files to other objects.
    /// </summary>
    public interface IDbMediaLinkManager : IDbDataManager
    {
        /// <summary>
        /// Raised in addition to the save events inherited from the base contract.
        /// </summary>
        event EventHandler<DataEventArgs> MediaLinkSaved;
        IMediaLinkProvider MediaLinkProvider { get; }

        /// <summary>
        /// Takes the raw column values of one link row.
        /// </summary>
        IDbMediaLink InsertObject(object[] data);

        bool SaveObject(IDbMediaLink dbDO);

        bool RemoveObject(IDbMediaLink dbDO);

        /// <summary>
        /// Removes only the link between dataObject and mediaFile; RemoveObject deletes a link
        /// object itself.
        /// </summary>
        bool RemoveMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile);

        /// <summary>
        /// order sets the media file's position among the media linked to dataObject.
        /// </summary>
        bool AddMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile, int order);

        /// <summary>
        /// Looks up a link by media id together with the object it is linked to.
        /// </summary>
        IDbMediaLink GetMediaLink(int mediaId, IDbDataObject dataObject);

        /// <summary>
        /// Compare with GetAssociatedPeople, which returns only the people directly linked,
        /// including source people.
        /// </summary>
        IList<IDbPerson> GetAllAssociatedPeople(IDbMediaFile mediaFile);

        IList<IDbFact> GetAssociatedFacts(IDbMediaFile mediaFile);

        IList<IDbSource> GetAssociatedSources(IDbMediaFile mediaFile);

        /// <summary>
        /// Gets the people, including the source people, who are directly linked to the given media
        /// </summary>
        /// <param name="mediaFile"></param>
        /// <returns></returns>
        IList<IDbPerson> GetAssociatedPeople(IDbMediaFile mediaFile);

        /// <summary>
        /// Get the places that are associated with the media given 
        /// </summary>
        /// <param name="mediaFile"></param>
        /// <returns></returns>
        IList<IDbPlace> GetAssociatedPlaces(IDbMediaFile mediaFile);

        /// <summary>
        /// Returns every link that points at the given media file.
        /// </summary>
        IList<IDbMediaLink> GetMediaLinks(int mediaFileID);

        /// <summary>
        /// Get the list of directly linked media to the current source
        /// </summary>
        /// <param name="dbObj"></param>
        /// <returns></returns>
        int GetDirectlyLinkedMediaCount(IDbMasterSource dbObj);

        /// <summary>
        /// Get the list of indirectly linked media to the current source
        /// </summary>
        /// <param name="dbObj"></param>
        /// <returns></returns>
        int GetIndirectlyLinkedMediaCount(IDbMasterSource dbObj);


        /// <summary>
        /// Returns true if the source has any linked media (directly or indirectly)
        /// </summary>
        /// <param name="dbObj"></param>
        /// <returns></returns>
        bool HasAssociatedMedia(IDbMasterSource dbObj);

        /// <summary>
        /// The key is of type IDbMedia id, the Value is of type IDbPerson id
        /// </summary>
        Dictionary<int, int> MediaIDsLinkedToAnyPerson { get; }

        /// <summary>
        /// Returns long ids, while MediaIDsLinkedToAnyPerson is keyed by int.
        /// </summary>
        List<long> GetMediaIDSLinkedtoAnySource();

        /// <summary>
        /// Loads every media link into memory.
        /// </summary>
        IList<IDbMediaLink> GetAll();

        /// <summary>
        /// Returns an enumerator, unlike most managers here, which return an IEnumerable.
        /// </summary>
        IEnumerator<IDbMediaLink> EnumerateAllObjects();

        /// <summary>
        /// Same sort arguments as the media file manager, but the list holds link objects.
        /// </summary>
        Task<IDbUpdatableMediaLinkSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder, IDbDataObject dataObject = null, bool isImageOnly = false, bool isAscending = true);

        /// <summary>
        /// Gets a sorted list of media associated to the IDbDataobject linked deep
        /// </summary>
        /// <param name="sortOrder"></param>
        /// <param name="dbDataObject"></param>
        /// <param name="isImageOnly"></param>
        /// <param name="isAscending"></param>
        /// <param name="deep"></param>
        /// <param name="distinct"></param>
        /// <returns></returns>
        Task<IDbUpdatableMediaLinkSortedList> GetSortedAllMediaLinksForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject, bool isImageOnly = false, bool isAscending = true, bool deep = true, bool distinct = false);
    }
}
