/*
 * Updatable sorted list of persons that can be searched by name, either by plain text or by
 * regular expression, on one of two fields. Each search method picks FullNameReversed when
 * isUsingReversName is true and FullName otherwise. It then passes the predicate, plus a start
 * index for next and previous searches, to the sorted data provider and narrows the result to int.
 * A NameAuthority is created in the constructor and kept in a field.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.DataObjectProvider;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for person over IDbPerson set
    /// </summary>
    internal class DbSearchablePersonSortedList : UpdatableList<IDbPerson>, IDbUpdatablePersonSortedList
    {
        #region IDbPersonSortedList Members

        /// <summary>
        /// Example: FindFirstIndexAmongName("Smith", true) searches FullNameReversed for "Smith".
        /// </summary>
        public int FindFirstIndexAmongName(string predicateString, bool isUsingReversName)
        {
            string searchField = isUsingReversName ? "FullNameReversed" : "FullName";
            return (int)SortedDataProvider.FindFirstIndex(searchField, predicateString);
        }

        public int FindNextIndexAmongName(string predicateString, int index, bool isUsingReversName)
        {
            string searchField = isUsingReversName ? "FullNameReversed" : "FullName";
            return (int)SortedDataProvider.FindNextIndex(searchField, predicateString, index);
        }

        public int FindPrevIndexAmongName(string predicateString, int index, bool isUsingReversName)
        {
            string searchField = isUsingReversName ? "FullNameReversed" : "FullName";
            return (int)SortedDataProvider.FindPrevIndex(searchField, predicateString, index);
        }

        #endregion

        private readonly NameAuthority _nameAuth;

        #region IDbSortedList Members

        /// <summary>
        /// The regexp string goes unchanged to the provider's regex search methods, with the same
        /// choice of field as the text searches.
        /// </summary>
        public int FindFirstIndexAmongFullNameRegexp(string regexp, bool isUsingReversName)
        {
            string searchField = isUsingReversName ? "FullNameReversed" : "FullName";
            return (int)SortedDataProvider.FindFirstIndexRegexp(searchField, regexp);
        }

        /// <summary>
        /// Next and previous searches continue from the given index in their own direction.
        /// </summary>
        public int FindNextIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName)
        {
            string searchField = isUsingReversName ? "FullNameReversed" : "FullName";
            return (int)SortedDataProvider.FindNextIndexRegexp(searchField, regexp, index);
        }

        public int FindPrevIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName)
        {
            string searchField = isUsingReversName ? "FullNameReversed" : "FullName";
            return (int)SortedDataProvider.FindPrevIndexRegexp(searchField, regexp, index);
        }

        #endregion

        public DbSearchablePersonSortedList(IUpdatableSortedDataProvider sortedDataProvider, IDbObjectProvider<IDbPerson> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
            _nameAuth = new NameAuthority();
        }
    }

}
