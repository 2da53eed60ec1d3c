/*
 * Manager contract for IDbSource records. It covers typed CRUD, several CreateSource forms, and
 * queries by master source, repository and media file. It also covers unlinked-source listing,
 * CitationData initialization, a sorted text list built from prepared data, filtered processing,
 * and FindCitation, which maps string fields and master-source details to an int.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.NextDB.Sort;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Data.NextDB.Queries;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
	public interface IDbCitationManager : IDbDataManager
	{
		event EventHandler<DataEventArgs> CitationSaved;

		ISourceProvider SourceProvider { get; }

		IDbSource Get(int id);

		IDbSource InsertObject(object[] data);

		bool SaveObject(IDbSource dbDO);

		bool RemoveObject(IDbSource dbDO);

		IDbSource CreateSource();

		IDbSource CreateSource(bool includeComment);

		IDbSource CreateSource(IDbDataObject dataObject);
		IList<int> GetAssociatedSourceIDsWhichContainsMedia(int[] masterSourceIDs, int mediaFileID);
		IList<IDbSource> GetAssociatedSources(IDbMasterSource masterSource);
		/// <summary>
		/// Returns a long count, while SourceCount below is an int.
		/// </summary>
		long GetAssociatedSourcesCount(IDbRepository repository);

		IList<IDbSource> GetAssociatedSources(IDbRepository repository);

		int SourceCount { get; }

		IEnumerable<IDbSource> GetUnlinkedSources(SourceListFilterType filterType);

		IDbSource InitializeDbSourceWithCitationData(IDbSource dest, CitationData src);

		IEnumerable<IDbSource> EnumerateAllObjects();

		/// <summary>
		/// Asynchronous: the list is built from an int-to-string dictionary and returned through a
		/// Task.
		/// </summary>
		Task<IDbCitationsTextSortedList> CreatePrepareCitationSortedList(IDictionary<int, string> preparedData);

		void FilterAndProcess(Action<IDbSource> action, string sqlFilter, params object[] parameters);

		IList<IDbSource> GetAll();

		/// <summary>
		/// masterSourceId is the only nullable int input.
		/// </summary>
		int FindCitation(String pid, String comment, String pageNumber, String url, String masterSourceStrRepres, String masterSourcePID, int? masterSourceId, FormatInfo masterSourceFormatter);
	}
}
