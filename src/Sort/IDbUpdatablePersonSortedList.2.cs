/*
 * Adds name search to an updatable person list. The search uses either plain text or a regular
 * expression over full names, and each kind finds the first match or the next or previous match
 * from an index. Every method takes an optional isUsingReversName flag, which is false by default.
 */
using VELBELIO.Shared.SortedList;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbUpdatablePersonSortedList : IUpdatableSortedList<IDbPerson>
    {
        int FindFirstIndexAmongName(string predicateString, bool isUsingReversName = false);
        int FindNextIndexAmongName(string predicateString, int index, bool isUsingReversName = false);
        int FindPrevIndexAmongName(string predicateString, int index, bool isUsingReversName = false);
        int FindFirstIndexAmongFullNameRegexp(string regexp, bool isUsingReversName = false);
        int FindNextIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName = false);
        int FindPrevIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName = false);
    }
}
