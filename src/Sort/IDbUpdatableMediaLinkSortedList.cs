/*
 * Declares an updatable sorted list of media links that reports whether it holds images or taps.
 * Its text searches return list positions, starting from an index for next and previous.
 */
using VELBELIO.Data.DB;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbUpdatableMediaLinkSortedList : IUpdatableSortedList<IDbMediaLink>
    {
        bool HasImages { get; }

        bool HasTaps { get; }

        int FindFirstIndex(string searchedText);
        int FindNextIndex(string searchedText, int index);
        int FindPrevIndex(string searchedText, int index);
    }
}
