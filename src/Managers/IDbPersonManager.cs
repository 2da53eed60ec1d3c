/*
 * Declares the person data manager. It covers creating, fetching, saving and removing person
 * objects, counts, sorted and filtered ID lists, walks from a root person, duplicate search, and
 * lookups that link persons to facts, notes, web links, tags and media. Two events let callers
 * subscribe to person saves and person-name saves. Most queries use int ids, but some use long
 * ids, so callers may need to convert between the two.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPersonManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> PersonSaved;
        event EventHandler<DataEventArgs> PersonNameSaved;

        /// <summary>
        /// Callers supply both the int id and the Guid.
        /// </summary>
        IDbPerson CreatePerson(int id, Guid pid );
        IDbPerson Get(int id);
        IDbPerson InsertObject(object[] data);
        bool SaveObject(IDbPerson dbDO);
        bool RemoveObject(IDbPerson dbDO);
        int PersonCount { get; }

        /// <summary>
        /// ignore is a params array, so a call may pass no ids at all.
        /// </summary>
        IDbPerson GetFirstPerson(params int[] ignore);
        IList<IDbPerson> GetAssociatedPeople(IDbSource source);
        IList<IDbPerson> GetAllAssociatedPeople(IDbSource source);
        IDbPerson FindDuplicatePerson(IDbPerson person);
        int FindPerson(IPersonName personName);

        /// <summary>
        /// The two overloads differ only in the third tuple item: PersonFormatInfo here and object
        /// on the next one. Tuples typed with object therefore bind to the second overload.
        /// </summary>
        Task<IDbUpdatablePersonSortedList> GetSortedBySortOrder(IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder);

        Task<IDbUpdatablePersonSortedList> GetSortedBySortOrder(IEnumerable<Tuple<PersonSortOrder, bool, object>> sortOrder);

        IEnumerable<IDbPerson> EnumerateAllObjects();
        void IteratePersonID(Action<int> callback);
        void SaveSortedPeople(IEnumerable<int> people, Action<int> progress);

        IDictionary<string, int> GetSurnames();
        IList<IDbPerson> GetAll();
        IList<int> GetAllIDs();

        IList<IDbPerson> AllPeopleWithMedia { get; }
        IList<IDbPerson> AllPeopleWithSources { get; }

        /// <summary>
        /// The three year queries share the same defaults: ascending order, no aka entries and a
        /// null idFilter. A call with no arguments uses all three defaults.
        /// </summary>
        List<int> GetAllSortedBirthDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null);
        List<int> GetAllSortedDeathDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null);
        List<int> GetAllSortedMarriageDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null);
        Task<IPersonWithAKAEntitiesSortedList> GetSortedPeopleWithAKAEntities(IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder);
        /// <summary>
        /// Results reach the caller through completion, which receives two long ids and returns a
        /// bool. The database name and password are optional and default to null.
        /// </summary>
        Task QuickFindDuplicates(QuickSearchParameters options, Func<long, long, bool> completion, string fileDatabasename = null, string fileDatabasenamePassword = null);
        /// <summary>
        /// Takes an int parent id but returns long ids, unlike the int-based ancestor and
        /// descendant queries below.
        /// </summary>
        List<long> GetAllDescendants(int parentId);
        IEnumerable<int> GetPersonIdsByFactId(int factId);
        /// <summary>
        /// Returns a nullable int, so the lookup may yield no person.
        /// </summary>
        int? GetPersonByPersonExternalId(int personExternalRecordId);
        IEnumerable<int> GetPersonIdsByNoteId(int personExternalRecordId);
        IEnumerable<int> GetPersonIdsByWebLinkId(int webLinkId);
        IEnumerable<int> GetPersonIdsByTagId(int tagId);
        IEnumerable<int> GetPersonIdsByPreferedMediaId(int mediaId);

        IEnumerable<int> GetAncestorsByRootPersonId(int rootPersonId);
        IEnumerable<int> GetDescendantsByRootPersonId(int rootPersonId);
        IEnumerable<int> GetAncestorsDescendantsByRootPersonId(int rootPersonId);

        /// <summary>
        /// Four variants with the same shape: each takes a root person id and an includeDescendants
        /// flag and returns int ids.
        /// </summary>
        IEnumerable<int> GetFourColorsFFAscendants(int rootPersonId, bool includeDescendants);
        IEnumerable<int> GetFourColorsFMAscendants(int rootPersonId, bool includeDescendants);
        IEnumerable<int> GetFourColorsMFAscendants(int rootPersonId, bool includeDescendants);
        IEnumerable<int> GetFourColorsMMAscendants(int rootPersonId, bool includeDescendants);

        IEnumerable<int> GetPersonIdsWithCroppedProfiles();
        /// <summary>
        /// Results are paged by startIndex and count. Ids to exclude are passed as PersonID values,
        /// not ints.
        /// </summary>
        IList<IDbPerson> Search(string query, int startIndex, int count, PersonID[] idsToExclude);
        /// <summary>
        /// The predicate defaults to null. The result maps each long person id to a list of
        /// strings.
        /// </summary>
        IDictionary<long, IList<string>> GetPersonsEmailFacts(Predicate<string> isEmailValid = null);
        Task<IDbFamilyCirclePeople> GetFamilyCirclePeople(long personId, int familyCircleLevel, FamilyCircleSortOrder sortOrder, bool ascending = true);
        (long personsAtSourcesCount, long referencesAtSourceCitationsCount, long referencesAtSourceCitationsToPersonsFilesCount) GetOrphanedReferencesData(IEnumerable<long> personsIds);
        /// <summary>
        /// params lets callers pass any number of Guids. The result maps each Guid to a long id.
        /// </summary>
        IDictionary<Guid, long> GetPersonIdsByGuids(params Guid[] personGuidList);
        bool HasFloatingGuids(IList<Guid> personGuidList);
    }
}
