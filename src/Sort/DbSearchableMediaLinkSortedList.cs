/*
 * Wraps an updatable sorted list of media links with caption search and with checks for image or
 * tap files. The provider is stored in the base and also in a local field typed as
 * IUpdatableSortedDataProvider, through which the regex and caption searches run. A handled
 * DataIsNotAvailableException turns into false or -1.
 */
using VELBELIO.Shared;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
	internal class DbSearchableMediaLinkSortedList : UpdatableList<IDbMediaLink>, IDbUpdatableMediaLinkSortedList
	{
		private readonly IUpdatableSortedDataProvider _sortedDataProvider;
		public DbSearchableMediaLinkSortedList(IUpdatableSortedDataProvider sortedDataProvider,
			IDbObjectProvider<IDbMediaLink> dbObjectProvider, IExceptionNotifyee exceptionNotifyee = null)
			: base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
		{
			_sortedDataProvider = sortedDataProvider;
		}

		public bool HasImages
		{
			get
			{
				bool result = false;

				try
				{
					// True when the provider finds any row whose FileName matches the image
					// pattern, that is, a first index of 0 or more; a handled failure leaves
					// false.
					result = _sortedDataProvider.FindFirstIndexRegexp("FileName", ImageUtils.IsImageRegEx) >= 0;
				}
				catch (DataIsNotAvailableException ex)
				{
					if (!HandleException(ex))
						throw;
				}

				return result;
			}
		}

		public bool HasTaps
		{
			get
			{
				bool result = false;

				try
				{
					// Same test as HasImages, using the tap pattern.
					result = _sortedDataProvider.FindFirstIndexRegexp("FileName", ImageUtils.IsTapRegEx) >= 0;
				}
				catch (DataIsNotAvailableException ex)
				{
					if (!HandleException(ex))
						throw;
				}

				return result;
			}
		}

		#region IDbMediaLinkSortedList members

		public int FindFirstIndex(string searchedText)
		{
			try
			{
				// Searches the FileCaption field with the text as given, without adding a
				// wildcard.
				return (int)(_sortedDataProvider.FindFirstIndex("FileCaption", searchedText));
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;

				return -1;
			}
		}

		public int FindNextIndex(string searchedText, int index)
		{
			try
			{
				return (int)(_sortedDataProvider.FindNextIndex("FileCaption", searchedText, index));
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
				return (int)(_sortedDataProvider.FindPrevIndex("FileCaption", searchedText, index));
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
