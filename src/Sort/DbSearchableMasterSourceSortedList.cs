/*
 * Adds text search on the "Title" field to an updatable sorted list of master sources. The
 * searched text goes to the provider unchanged, whereas the citation list appends %.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
	internal class DbSearchableMasterSourceSortedList : UpdatableList<IDbMasterSource>, IDbUpdatableMasterSourceSortedList
	{
		public DbSearchableMasterSourceSortedList(IUpdatableSortedDataProvider sortedDataProvider,
			IDbObjectProvider<IDbMasterSource> dbObjectProvider, IExceptionNotifyee exceptionNotifyee = null)
			: base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
		{
		}

		#region IDbMasterSourceSortedList members

		public int FindFirstIndex(string searchedText)
		{
			try
			{
				// A DataIsNotAvailableException that HandleException accepts gives -1; if
				// HandleException returns false, the exception is rethrown.
				return (int)SortedDataProvider.FindFirstIndex("Title", searchedText);
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;

				return -1;
			}
		}

		/// <summary>
		/// FindNextIndex and FindPrevIndex pass index to the provider as the starting position; the
		/// direction depends on which provider method is called.
		/// </summary>
		public int FindNextIndex(string searchedText, int index)
		{
			try
			{
				return (int)SortedDataProvider.FindNextIndex("Title", searchedText, index);
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;

				return -1;
			}
		}

		public int FindPrevIndex(string searchedText, int index)
		{
			try
			{
				return (int)SortedDataProvider.FindPrevIndex("Title", searchedText, index);
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;

				return -1;
			}
		}

		#endregion
	}
}
