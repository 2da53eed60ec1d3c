/*
 * Defines the sort choices for family-circle lookups and extra person queries. These include ID
 * lists sorted by a sex order that the caller supplies plus further sort keys, ID sets picked by
 * living, adult or email status, and an async family-circle lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public enum FamilyCircleSortOrder
    {
        Name,
        Age,
        New
    }

    public interface IExtendedDbPersonManager
    {
        IList<Tuple<int, string>> GetSortedListIDAndFamNamesByCustomSexOrder(IList<string> customSexOrder, params Tuple<PersonSortOrder, bool, PersonFormatInfo>[] additinalSortOrder);
        /// <summary>
        /// Unlike the line above, ids here are long and each entry also carries a sex string and a
        /// formatted name. The extra sort keys are params, so a call may pass none.
        /// </summary>
        IList<(long ID, string FamName, string Sex,string ZeroIndexWindowsNameWithDate)> GetSortedListIDFamNamesAndSexByCustomSexOrder(IList<string> customSexOrder, params Tuple<PersonSortOrder, bool, PersonFormatInfo>[] additionalSortOrder);

        IList<int> GetLivingIDs();
        IList<int> GetAdultLivingOrHasEmailIDs();
        IEnumerable<long> GetIsLivingAdultPersonIds();
        Tuple<IList<int>, IList<int>> GetAdultLivingOrHasEmailAndIsLivingIDs();
        IEnumerable<int> FilterChangedAdultLivingOrHasEmail(IEnumerable<int> personsToFilter);

        Task<IDbFamilyCirclePeople> GetFamilyCirclePeople(long personId, int familyCircleLevel, FamilyCircleSortOrder sortOrder, bool ascending = true);
    }
}
