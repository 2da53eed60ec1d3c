using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Person table.</summary>
    public interface IPersonProvider : IDataObjectProvider
    {
        IEnumerable<long> GetAllIDs();
        /// <summary>Id of the first person whose id is not in <paramref name="ignoreIds"/>.</summary>
        long GetFirstPerson(long[] ignoreIds);
        IList<long> GetPeopleAssociatedWithSource(int sourceId);
        /// <summary>Calls <paramref name="callback"/> with each person id matching the filter (all when null).</summary>
        void ProcessObjectID(Action<long> callback, string filter, bool ignorePersonIDsFilter);
        void SaveSortedPeople(IEnumerable<long> personIds, Action<int> progress);
        IDictionary<string, int> GetPersonFamilyNameUsage();

        IEnumerable<long> GetIsLivingPersonIds();
        IEnumerable<long> GetIsLivingAdultOrHasEmailPersonIds();
        IEnumerable<long> GetIsLivingAdultPersonIds();
        /// <summary>Item1: living adults or living people with an e-mail; Item2: living people.</summary>
        Tuple<IList<long>, IList<long>> GetIsLivingAdultOrHasEmailAndIsLivingPersonIds();

        List<int> GetAllSortedBirthDateYears(bool ascending, bool addAka, List<long> personIdFilter);
        List<int> GetAllSortedDeathDateYears(bool ascending, bool addAka, List<long> personIdFilter);
        List<int> GetAllSortedMarriageDateYears(bool ascending, bool addAka, List<long> personIdFilter);

        Task<ISortedPersonDataProvider> GetSortedPeopleWithAKAEntities(IEnumerable<SortDescriptor> sortDescriptors);
        /// <summary>Reports each pair of possible duplicates to <paramref name="completion"/>; it returns false to stop.</summary>
        Task QuickFindDuplicates(QuickSearchParameters options, Func<long, long, bool> completion, string fileDatabaseName, string fileDatabasePassword);

        List<long> GetAllDescendants(int parentId);
        IEnumerable<long> GetPersonIdsByFactId(int factId);
        IEnumerable<long> GetPersonIdsByNoteId(int noteId);
        IEnumerable<long> GetPersonIdsByWebLinkId(int webLinkId);
        IEnumerable<long> GetPersonIdsByTagId(int tagId);
        IEnumerable<long> GetPersonIdsByPreferedMediaID(int mediaId);
        IEnumerable<long> GetPersonIdsWithCroppedProfiles();

        IEnumerable<long> GetAncestorsByRootPersonId(int rootPersonId);
        IEnumerable<long> GetDescendantsByRootPersonId(int rootPersonId);
        IEnumerable<long> GetAncestorsDescendantsByRootPersonId(int rootPersonId);
        /// <summary>Ancestors along the four grand-parent lines selected by the flags.</summary>
        IEnumerable<long> GetFourColorAncestorsByRootPersonId(int rootPersonId, bool firstFather, bool secondFather, bool thirdFather, bool fourthFather, bool includeDescendants);

        IDictionary<long, IList<string>> GetPersonsEmailFacts(Predicate<string> isEmailValid);
        (long personsAtSourcesCount, long referencesAtSourceCitationsCount, long referencesAtSourceCitationsToPersonsFilesCount) GetOrphanedReferencesData(IEnumerable<long> personsIds);
        IDictionary<Guid, long> GetPersonIdsByGuids(Guid[] personGuids);
        bool ListContainsGuidsWhichAreNotInPersonGUIDs(IList<Guid> personGuids);
    }
}
