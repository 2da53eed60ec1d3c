using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using MyFamily.Shared;
using MyFamily.Shared.Enumerations;
using MyFamily.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for people, covering creation, lookup, sorting, duplicate search and date queries.
    /// </summary>
    public interface IDbPersonManager : IDbDataManager
    {
        /// <summary>
        /// PersonNameSaved is a separate event from PersonSaved, so a handler that needs name
        /// changes should subscribe to it as well.
        /// </summary>
        event EventHandler<DataEventArgs> PersonSaved;
        event EventHandler<DataEventArgs> PersonNameSaved;
        IPersonProvider PersonProvider { get; }

        /// <summary>
        /// The caller supplies both the integer id and the Guid.
        /// </summary>
        IDbPerson CreatePerson(int id, Guid pid);

        IDbPerson Get(int id);

        IDbPerson InsertObject(object[] data);

        bool SaveObject(IDbPerson dbDO);

        bool RemoveObject(IDbPerson dbDO);

        /// <summary>
        /// Get the total number of people in the database.
        /// </summary>
        int PersonCount { get; }

        /// <summary>
        /// Skips any person whose id is passed in ignore.
        /// </summary>
        IDbPerson GetFirstPerson(params int[] ignore);

        /// <summary>
        /// Get an associated people to a given source.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        IList<IDbPerson> GetAssociatedPeople(IDbSource source);

        /// <summary>
        /// Get an associated people to a given master source.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        IList<IDbPerson> GetAllAssociatedPeople(IDbSource source);

        /// <summary>
        /// Returns null if no duplicate found.
        /// </summary>
        /// <param name="person"></param>
        /// <returns></returns>
        IDbPerson FindDuplicatePerson(IDbPerson person);

        /// <summary>
        /// Find the first person with a matching name and return the internal ID.
        /// </summary>
        /// <param name="personName"></param>
        /// <returns></returns>
        int FindPerson(IPersonName personName);

        /// <summary>
        /// Internal caller only, they must guarantee in the correct order in collection 
        /// passed to the method.
        /// Generates a new sort order every call, if you need to do this call Save 
        /// or if you want just the sorted list use GetSortedBySortOrder(sorters) method.
        /// <exception cref="OperationCanceledException">The operation was cancelled</exception>
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        Task<IDbUpdatablePersonSortedList> GetSortedBySortOrder(IEnumerable<System.Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder);

        /// <summary>
        /// Yields people one at a time instead of loading them all.
        /// </summary>
        IEnumerable<IDbPerson> EnumerateAllObjects();

        /// <summary>
        /// Passes only ids to the callback, without loading person objects.
        /// </summary>
        void IteratePersonID(Action<int> callback);

        /// <summary>
        /// Use internally only.
        /// </summary>
        /// <param name="people"></param>
        /// <param name="progress"></param>
        void SaveSortedPeople(IEnumerable<int> people, Action<int> progress);

        /// <summary>
        /// Returns surename to number of people with it. The count does not get AKA people only actually last names.
        /// </summary>
        /// <returns></returns>
        IDictionary<string, int> GetSurnames();

        /// <summary>
        /// Use with caution this loads all the IDbPerson in memory.
        /// </summary>
        /// <returns></returns>
        IList<IDbPerson> GetAll();
        /// <summary>
        /// Returns ids only, a lighter alternative to GetAll.
        /// </summary>
        IList<int> GetAllIDs();

        /// <summary>
        /// Computes a list of people; evaluate it once and keep the result.
        /// </summary>
        IList<IDbPerson> AllPeopleWithMedia { get; }

        IList<IDbPerson> AllPeopleWithSources { get; }

        /// <summary>
        /// Gets all the sorted birth dates
        /// </summary>
        /// <param name="ascending"></param>
        /// <returns></returns>
        List<int> GetAllSortedBirthDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null);

        /// <summary>
        /// Get all the sorted death dates
        /// </summary>
        /// <param name="ascending"></param>
        /// <returns></returns>
        List<int> GetAllSortedDeathDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null);

        /// <summary>
        /// Gets all the sorted marriage dates
        /// </summary>
        /// <returns></returns>
        List<int> GetAllSortedMarriageDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null);

        /// <summary>
        /// Each tuple supplies a sort key, a bool flag and a format, and the order of the tuples is
        /// the order the keys are applied in.
        /// </summary>
        Task<IPersonWithAKAEntitiesSortedList> GetSortedPeopleWithAKAEntities(IEnumerable<System.Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder);
        /// <summary>
        /// Async method to return any duplicate people
        /// </summary>
        /// <param name="nextDB"></param>
        /// <param name="completion"></param>

        Task QuickFindDuplicates(QuickSearchParameters options, Func<long, long, bool> completion, string fileDatabasename = null, string fileDatabasenamePassword = null);

        /// <summary>
        /// The modular form fo VELBELIO's GetAllDescendants
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        List<long> GetAllDescendants(int parentId);

    }
}
