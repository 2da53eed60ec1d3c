/*
 * Declares a sorted list of citation texts with a first text match, and next and previous text
 * matches counted from a given index.
 */
using VELBELIO.Shared.SortedList;
using VELBELIO.Data.DB;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbCitationsTextSortedList : ISortedList<string>
    {
        int FindFirstIndex(string searchedText);
        int FindNextIndex(string searchedText, int index);
        int FindPrevIndex(string searchedText, int index);
    }
}
