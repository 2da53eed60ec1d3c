using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
 
namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>Interface Source database manager</summary>
  public interface IDbCitationManager : IDbDataManager
	{
		/// <summary>
		/// Raised when a citation is saved, alongside the inherited Saved event.
		/// </summary>
		event EventHandler<DataEventArgs> CitationSaved;
		
		ISourceProvider SourceProvider { get; }

		/// <summary>Gets a source.</summary>
		/// <param name="id">Source ID</param>
		/// <returns>Data object if it has been found, otherwise <c>null</c></returns>
		IDbSource Get(int id);

		/// <summary>Adds a source into the manager.</summary>
		/// <param name="data">Object data</param>
		/// <returns>New data object instance if succeded, otherwise </returns>
		IDbSource InsertObject(object[] data);

		/// <summary>Saves a source.</summary>
		/// <param name="dbDO">Data object to be saved</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool SaveObject(IDbSource dbDO);

		/// <summary>Removes a source from the manager.</summary>
		/// <param name="dbDO">Data object to be removed</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool RemoveObject(IDbSource dbDO);
		
		/// <summary>
		/// Three ways to create a source: plain, with a comment flag, or tied to an existing data
		/// object.
		/// </summary>
		IDbSource CreateSource();

		IDbSource CreateSource(bool includeComment);

		IDbSource CreateSource(IDbDataObject dataObject);

		/// <summary>
		/// An int count, unlike the long count from GetAssociatedSourcesCount.
		/// </summary>
		int SourceCount { get; }

		/// <summary> Get associated sources for a master source </summary>
		/// <param name="masterSource">Master source</param>
		/// <returns>Collection of sources</returns>
		IList<IDbSource> GetAssociatedSources(IDbMasterSource masterSource);

		/// <summary>
		/// Get associated source count for a repository
		/// </summary>
		long GetAssociatedSourcesCount(IDbRepository repository);

		/// <summary>
		/// List form of GetAssociatedSourcesCount for the same repository.
		/// </summary>
		IList<IDbSource> GetAssociatedSources(IDbRepository repository);

		/// <summary>
		/// Takes several master-source ids at once and one media file id; returns source ids, not
		/// objects.
		/// </summary>
		IList<int> GetAssociatedSourceIDsWhichContainsMedia(int[] masterSourceIDs, int mediaFileID);

		IEnumerable<IDbSource> GetUnlinkedSources(SourceListFilterType filterType);

		/// <summary>
		/// dest is the object to fill and src the citation data read from.
		/// </summary>
		IDbSource InitializeDbSourceWithCitationData(IDbSource dest, CitationData src);

		/// <summary>
		/// Gets all data objects found from manager.
		/// </summary>
		/// <returns>List of data objects</returns>
		IEnumerable<IDbSource> EnumerateAllObjects();

		/// <summary>
		/// make IDbCitationsTextSortedList by citation IDs list and prepared texts for sorting
		/// </summary>
		/// <param name="preparedData">Dictionary CitationId -> Prepared Text for Sorting</param>
		/// <returns>constructed object which serve custom sorting of citations by prepared texts</returns>
		Task<IDbCitationsTextSortedList> CreatePrepareCitationSortedList(IDictionary<int, string> preparedData);
		
		/// <summary>
		/// filters and processes sources satisfying the sqlFilter
		/// </summary>
		/// <param name="action">action to process data objects</param>
		/// <param name="sqlFilter">sql filter</param>
		/// <param name="parameters">parameters of sql filter</param>
		void FilterAndProcess(Action<IDbSource> action, string sqlFilter, params object[] parameters);

		IList<IDbSource> GetAll();

		/// <summary>
		/// Returns an int. The master source is given three ways: text form, PID and a nullable id,
		/// with a FormatInfo alongside.
		/// </summary>
		int FindCitation(
			string pid, 
			string comment, 
			string pageNumber, 
			string url,
			string masterSourceStrRepres,
			string masterSourcePID, 
			int? masterSourceId,
			FormatInfo masterSourceFormatter);

		/// <summary>
		/// One web link can map to several citations, hence the enumerable.
		/// </summary>
		IEnumerable<int> GetCitationIdByWebLinkId(int webLinkId);

		/// <summary>
		/// Person id in, source ids out.
		/// </summary>
		IList<int> GetRelatedSourcesIds(int personId);
	} 
}
