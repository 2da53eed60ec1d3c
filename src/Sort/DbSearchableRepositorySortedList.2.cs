/*
 * Updatable sorted list of repositories whose search methods match text against the Name field
 * through the sorted data provider.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for repository over IDbRepository set
    /// </summary>
    internal class DbSearchableRepositorySortedList : UpdatableList<IDbRepository>, IDbUpdatableRepositorySortedList
    {
        public DbSearchableRepositorySortedList(IUpdatableSortedDataProvider sortedDataProvider, IDbObjectProvider<IDbRepository> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
        }

        #region IDbRepositorySortedList Members

        public int FindFirstIndex(string searchedText)
        {
            // The text is passed unchanged, next and previous searches start from the given index,
            // and the provider's results are narrowed to int.
            return (int)SortedDataProvider.FindFirstIndex("Name", searchedText);
        }

        public int FindNextIndex(string searchedText, int index)
        {
            return (int)SortedDataProvider.FindNextIndex("Name", searchedText, index);
        }

        public int FindPrevIndex(string searchedText, int index)
        {
            return (int)SortedDataProvider.FindPrevIndex("Name", searchedText, index);
        }

        #endregion
    }

}
