/*
 * Sorted list of citation text strings that can be searched on the formattedText field through the
 * sorted data provider.
 */
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for person citations over strings data set
    /// </summary>
    internal class DbSearchableCitationsTextSortedList : SortedList<string>, IDbCitationsTextSortedList
    {
        public DbSearchableCitationsTextSortedList(ISortedDataProvider sortedDataProvider, IDbObjectProvider<string> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
        }

        #region IDbCitationsTextSortedList Members

        public int FindFirstIndex(string searchedText)
        {
            // A % is appended to the search text before it reaches the provider; "Smi" is sent as
            // "Smi%". The provider's long result is narrowed to int.
            return (int)SortedDataProvider.FindFirstIndex("formattedText", searchedText + "%");
        }

        public int FindNextIndex(string searchedText, int index)
        {
            return (int)SortedDataProvider.FindNextIndex("formattedText", searchedText + "%", index);
        }

        public int FindPrevIndex(string searchedText, int index)
        {
            return (int)SortedDataProvider.FindPrevIndex("formattedText", searchedText + "%", index);
        }

        #endregion


    }

}
