/*
 * Declares an updatable sorted list of repositories whose text searches return list positions,
 * stepping from an index.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbUpdatableRepositorySortedList: IUpdatableSortedList<IDbRepository>
    {
        int FindFirstIndex(string searchedText);
        int FindNextIndex(string searchedText, int index);
        int FindPrevIndex(string searchedText, int index);
    }
}
