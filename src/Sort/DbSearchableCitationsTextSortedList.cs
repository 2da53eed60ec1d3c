/*
 * Adds text search to a sorted list of citation texts. Each search runs on the "formattedText"
 * field through the base's SortedDataProvider, with % appended to the searched text, e.g. "Smi"
 * becomes "Smi%". A DataIsNotAvailableException that HandleException accepts gives -1.
 */
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
	internal class DbSearchableCitationsTextSortedList : SortedList<string>, IDbCitationsTextSortedList
	{
		public DbSearchableCitationsTextSortedList(ISortedDataProvider sortedDataProvider,
			IDbObjectProvider<string> dbObjectProvider, IExceptionNotifyee exceptionNotifyee = null)
			: base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
		{
		}

		#region IDbCitationsTextSortedList members

		public int FindFirstIndex(string searchedText)
		{
			try
			{
				return (int)SortedDataProvider.FindFirstIndex("formattedText", searchedText + "%");
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;

				return -1;
			}
		}

		/// <summary>
		/// The index is passed on as the position to search from, and the provider's result is cast
		/// to int.
		/// </summary>
		public int FindNextIndex(string searchedText, int index)
		{
			try
			{
				return (int)SortedDataProvider.FindNextIndex("formattedText", searchedText + "%", index);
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
				return (int)SortedDataProvider.FindPrevIndex("formattedText", searchedText + "%", index);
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
