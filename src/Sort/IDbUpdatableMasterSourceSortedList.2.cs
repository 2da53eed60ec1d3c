/*
 * Adds a first text match, and next and previous text matches counted from an index, to an
 * updatable sorted list of master sources.
 */
using VELBELIO.Shared.SortedList;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbUpdatableMasterSourceSortedList : IUpdatableSortedList<IDbMasterSource>
    {
        int FindFirstIndex(string searchedText);
        int FindNextIndex(string searchedText, int index);
        int FindPrevIndex(string searchedText, int index);
    }
}
