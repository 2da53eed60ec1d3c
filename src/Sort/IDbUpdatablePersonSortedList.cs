/*
 * Declares an updatable sorted list of people with two kinds of search: asynchronous ones that
 * gather every matching person id, and synchronous first, next and previous ones that return a
 * list index by a name string or a full-name regular expression.
 */
using VELBELIO.Data.DB;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbUpdatablePersonSortedList :
        IUpdatableSortedList<IDbPerson>
    {
        /// <summary>
        /// One overload takes given and family name parts separately, the other a single name part.
        /// </summary>
        Task<List<long>> FindAllPersonIdsWhereNamesContains(string givenNamePart, string familyNamePart);
        Task<List<long>> FindAllPersonIdsWhereNamesContains(string namePart);

        /// <summary>
        /// isUsingReversName defaults to false in all six index searches, so callers opt in
        /// explicitly.
        /// </summary>
        int FindFirstIndexAmongName(string predicateString, bool isUsingReversName = false);
        int FindNextIndexAmongName(string predicateString, int index, bool isUsingReversName = false);
        int FindPrevIndexAmongName(string predicateString, int index, bool isUsingReversName = false);

        int FindFirstIndexAmongFullNameRegexp(string regexp, bool isUsingReversName = false);
        int FindNextIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName = false);
        int FindPrevIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName = false);
    }
}
