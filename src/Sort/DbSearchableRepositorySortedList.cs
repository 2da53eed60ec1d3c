/*
 * Adds text search over the Name column to an updatable sorted list of repositories. The first,
 * next and previous searches each return the provider's index cast to int. They return -1 when a
 * data-unavailable error was passed to the exception notifyee. Without a notifyee the error is
 * rethrown.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    internal class DbSearchableRepositorySortedList :
        UpdatableList<IDbRepository>,
        IDbUpdatableRepositorySortedList
    {
        public DbSearchableRepositorySortedList(
            IUpdatableSortedDataProvider sortedDataProvider,
            IDbObjectProvider<IDbRepository> dbObjectProvider,
            IExceptionNotifyee exceptionNotifyee = null
        ) : base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
        {
        }

        public int FindFirstIndex(string searchedText)
        {
            try
            {
                return (int)(this.SortedDataProvider.FindFirstIndex("Name", searchedText));
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        /// <summary>
        /// index is the position the search moves on from, passed unchanged to the provider, as in
        /// FindPrevIndex below.
        /// </summary>
        public int FindNextIndex(string searchedText, int index)
        {
            try
            {
                return (int)this.SortedDataProvider.FindNextIndex("Name", searchedText, index);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        public int FindPrevIndex(string searchedText, int index)
        {
            try
            {
                return (int)this.SortedDataProvider.FindPrevIndex("Name", searchedText, index);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }
    }
}
