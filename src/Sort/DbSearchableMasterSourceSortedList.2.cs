/*
 * Updatable sorted list of master sources whose three search methods look up text in the Title
 * field through the sorted data provider, narrowing each result to int.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for master source over IDbMasterSource set
    /// </summary>
    internal class DbSearchableMasterSourceSortedList : UpdatableList<IDbMasterSource>, IDbUpdatableMasterSourceSortedList
    {
        public DbSearchableMasterSourceSortedList(IUpdatableSortedDataProvider sortedDataProvider, IDbObjectProvider<IDbMasterSource> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
        }

        #region IDbMasterSourceSortedList Members

        public int FindFirstIndex(string searchedText)
        {
            // Unlike the citation list, the search text is passed unchanged with no suffix; the
            // next and previous searches start from the given index.
            return (int)(SortedDataProvider.FindFirstIndex("Title", searchedText));
        }

        public int FindNextIndex(string searchedText, int index)
        {
            return (int)(SortedDataProvider.FindNextIndex("Title", searchedText, index));
        }

        public int FindPrevIndex(string searchedText, int index)
        {
            return (int)(SortedDataProvider.FindPrevIndex("Title", searchedText, index));
        }

        #endregion
    }

}
