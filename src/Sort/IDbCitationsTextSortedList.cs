/*
 * Declares a sorted list of citation texts whose text searches return list positions, the next and
 * previous ones starting from a given index.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbCitationsTextSortedList : ISortedList<string>
    {
        int FindFirstIndex(string searchedText);
        int FindNextIndex(string searchedText, int index);
        int FindPrevIndex(string searchedText, int index);
    }
}
