/*
 * Declares the contract for links between media files and data objects. It covers raw insert, save
 * and remove, adding or removing a media file on an object with an order, and reverse lookups from
 * a media file to its people, facts, sources and places. It also covers master-source media counts
 * and asynchronous sorted lists and counts per object. MediaLinkSaved reports saves.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Data;

namespace VELBELIO.Data.NextDB.Managers
{
	public interface IDbMediaLinkManager : IDbDataManager
	{
		event EventHandler<DataEventArgs> MediaLinkSaved;
		IMediaLinkProvider MediaLinkProvider { get; }
		IDbMediaLink InsertObject(object[] data);
		bool SaveObject(IDbMediaLink dbDO);
		bool RemoveObject(IDbMediaLink dbDO);
		/// <summary>
		/// RemoveMediaFile and AddMediaFile take the object first, then the media file;
		/// AddMediaFile also needs an order.
		/// </summary>
		bool RemoveMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile);
		bool AddMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile, int order);
		IDbMediaLink GetMediaLink(int mediaId, IDbDataObject dataObject);
		/// <summary>
		/// checkForOpen defaults to true.
		/// </summary>
		IList<IDbPerson> GetAllAssociatedPeople(IDbMediaFile mediaFile, bool checkForOpen = true);
		IList<IDbFact> GetAssociatedFacts(IDbMediaFile mediaFile);
		IList<IDbSource> GetAssociatedSources(IDbMediaFile mediaFile);
		IList<IDbPerson> GetAssociatedPeople(IDbMediaFile mediaFile);
		IList<IDbPlace> GetAssociatedPlaces(IDbMediaFile mediaFile);
		IList<IDbMediaLink> GetMediaLinks(int mediaFileID);
		int GetDirectlyLinkedMediaCount(IDbMasterSource dbObj);
		int GetIndirectlyLinkedMediaCount(IDbMasterSource dbObj);
		bool HasAssociatedMedia(IDbMasterSource dbObj);
		/// <summary>
		/// A Dictionary of int to int exposed as a property.
		/// </summary>
		Dictionary<int, int> MediaIDsLinkedToAnyPerson { get; }
		List<long> GetMediaIDSLinkedtoAnySource();
		IList<IDbMediaLink> GetAll();
		/// <summary>
		/// Returns an IEnumerator, not an IEnumerable, so foreach cannot use the result directly;
		/// callers must loop with MoveNext.
		/// </summary>
		IEnumerator<IDbMediaLink> EnumerateAllObjects();
		/// <summary>
		/// The CancellationToken here is required and comes before the optional parameters. The
		/// count method below takes the same filters with the token last and defaulted.
		/// </summary>
		Task<IDbUpdatableMediaLinkSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder, CancellationToken ct, IDbDataObject dataObject = null, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool distinct = false);
		Task<long> GetCountForSpecificObject(IDbDataObject dataObject = null, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool distinct = false, CancellationToken ct = default(CancellationToken));
		/// <summary>
		/// deep defaults to true and distinct to false, matching the count method below.
		/// </summary>
		Task<IDbUpdatableMediaLinkSortedList> GetSortedAllMediaLinksForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject, CancellationToken ct, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool deep = true, bool distinct = false);
		Task<long> GetCountOfAllMediaLinksForObject(IDbDataObject dbDataObject, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool deep = true, bool distinct = false, CancellationToken ct = default(CancellationToken));
		/// <summary>
		/// personNameFormat is passed as a plain string.
		/// </summary>
		Task<IDbMediaLinkSortedByOwnerList> GetLinksForMediaSortedByOwnerStringRepresentation(int mediaFileID, string personNameFormat, CancellationToken token = default(CancellationToken));
		IList<long> GetCitationMediaLinksIds(long citationId);
		IList<long> GetMastersourceMediaLinksIds(long citationId);
	}
}
