/*
 * Adds name search to an updatable sorted list of people. The ID queries return the provider's
 * task and match name parts anywhere by wrapping them in % markers. The index searches step
 * through the list by plain text or regex over either the full name or its reversed form. Each
 * call sends data-unavailable errors to the exception notifyee and returns an empty or -1 result,
 * or rethrows when no notifyee is set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjectProvider;
using TaldaTor.Shared;
using VELBELIO.Shared;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    internal class DbSearchablePersonSortedList :
        UpdatableList<IDbPerson>,
        IDbUpdatablePersonSortedList
    {
        private readonly NameAuthority _nameAuth;

        public DbSearchablePersonSortedList(
            IUpdatableSortedDataProvider sortedDataProvider,
            IDbObjectProvider<IDbPerson> dbObjectProvider,
            IExceptionNotifyee exceptionNotifyee = null
        ) : base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
        {
            _nameAuth = new NameAuthority();
        }

        /// <summary>
        /// For example, "ann" becomes the pattern "%ann%" on the FullName column. Only an exception
        /// thrown while the provider starts the query is caught here; one raised inside the
        /// returned task reaches whoever awaits it.
        /// </summary>
        public Task<List<long>> FindAllPersonIdsWhereNamesContains(string namePart)
        {
            try
            {
                return this.SortedDataProvider.FindAllIdx("FullName", "%" + namePart + "%");
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return Task.FromResult(new List<long>());
            }
        }

        /// <summary>
        /// Both patterns go to the provider together as column and pattern pairs. A null part
        /// concatenates as an empty string, giving the pattern "%%" for that column.
        /// </summary>
        public Task<List<long>> FindAllPersonIdsWhereNamesContains(string givenNamePart, string familyNamePart)
        {
            try
            {
                return this.SortedDataProvider.FindAllIdx(new (string, string)[]
                {
                    ( "GivenName", "%" + givenNamePart + "%" ),
                    ( "FamilyName", "%" + familyNamePart + "%" ),
                });
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return Task.FromResult(new List<long>());
            }
        }

        /// <summary>
        /// When isUsingReversName is true the search runs on FullNameReversed instead of FullName.
        /// The result is the provider's long index cast to int, or -1 after a handled failure.
        /// </summary>
        public int FindFirstIndexAmongName(string predicateString, bool isUsingReversName)
        {
            string fieldToSort = isUsingReversName ? "FullNameReversed" : "FullName";
            try
            {
                return (int)(this.SortedDataProvider.FindFirstIndex(fieldToSort, predicateString));
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        /// <summary>
        /// index is the position the search continues from, passed unchanged to the provider; the
        /// previous-match search below takes it the same way.
        /// </summary>
        public int FindNextIndexAmongName(string predicateString, int index, bool isUsingReversName)
        {
            string fieldToSort = isUsingReversName ? "FullNameReversed" : "FullName";
            try
            {
                return (int)this.SortedDataProvider.FindNextIndex(fieldToSort, predicateString, index);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        public int FindPrevIndexAmongName(string predicateString, int index, bool isUsingReversName)
        {
            string fieldToSort = isUsingReversName ? "FullNameReversed" : "FullName";
            try
            {
                return (int)this.SortedDataProvider.FindPrevIndex(fieldToSort, predicateString, index);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        /// <summary>
        /// Same column choice as the plain searches, but the predicate is a regular expression
        /// handed to the provider's regexp search.
        /// </summary>
        public int FindFirstIndexAmongFullNameRegexp(string regexp, bool isUsingReversName)
        {
            try
            {
                return (int)(this.SortedDataProvider.FindFirstIndexRegexp(isUsingReversName ? "FullNameReversed" : "FullName", regexp));
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        public int FindNextIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName)
        {
            try
            {
                return (int)(this.SortedDataProvider.FindNextIndexRegexp(isUsingReversName ? "FullNameReversed" : "FullName", regexp, index));
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        public int FindPrevIndexAmongFullNameRegexp(string regexp, int index, bool isUsingReversName)
        {
            try
            {
                return (int)(this.SortedDataProvider.FindPrevIndexRegexp(isUsingReversName ? "FullNameReversed" : "FullName", regexp, index));
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }
    }
}
