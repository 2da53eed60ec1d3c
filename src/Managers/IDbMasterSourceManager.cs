/*
 * Declares the contract for a manager of master sources. It covers creation with or without a
 * title, lookup, raw insert, save and remove, and counting. It also covers repository and media
 * associations, a title-sorted asynchronous list, filtered processing and listing of all objects
 * or IDs. The SourceSaved event reports saves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using VELBELIO.Sources;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
	public interface IDbMasterSourceManager : IDbDataManager
	{
		event EventHandler<DataEventArgs> SourceSaved;
		IMasterSourceProvider MasterSourceProvider { get; }
		IDbMasterSource CreateMasterSource();
		IDbMasterSource CreateMasterSource(string title);
		IDbMasterSource Get(int id);
		IDbMasterSource InsertObject(object[] data);
		bool SaveObject(IDbMasterSource dbDO);
		bool RemoveObject(IDbMasterSource dbDO);
		int MasterSourceCount { get; }
		/// <summary>
		/// Arguments go destination first, then source data.
		/// </summary>
		void InitializeDbMasterSourceWithMasterSourceData(IDbMasterSource dest, MasterSourceData src);
		IList<IDbMasterSource> AssociatedMasterSources(IDbRepository repository);
		IList<int> GetObjectIDsWhichContainsMedia(int mediaFileID);
		/// <summary>
		/// Both media lookups take a mediaFileID and return int object IDs.
		/// </summary>
		IList<int> GetAssociatedSourceObjectIDsWhichContainsMedia(int mediaFileID);
		/// <summary>
		/// Sorting is asynchronous and uses the supplied FormatInfo; isAscending defaults to true.
		/// </summary>
		Task<IDbUpdatableMasterSourceSortedList> GetSortedByTitle(FormatInfo formatter, bool isAscending = true);
		IEnumerable<IDbMasterSource> EnumerateAllObjects();
		/// <summary>
		/// Follows the same SQL-string-plus-params pattern as the other managers' FilterAndProcess.
		/// </summary>
		void FilterAndProcess(Action<IDbMasterSource> action, string sqlFilter, params object[] parameters);
		IList<IDbMasterSource> GetAll();
		IList<int> GetAllIDs();

		/// <summary>
		/// Returns count of all sources that aren't of a type provided in parameter
		/// </summary>
		int GetCountWithSourceTypeFilter(params SourceType[] excludeList);
	}
}
