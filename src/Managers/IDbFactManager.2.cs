using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for facts attached to people or relationships, including which fact of each type is
    /// the preferred one.
    /// </summary>
    public interface IDbFactManager : IDbDataManager, IAlgorithmsOfDbFactManager
    {
        /// <summary>
        /// Raised in addition to the Saving, Saved and PostSaved events inherited from the base
        /// contract.
        /// </summary>
        event EventHandler<DataEventArgs> FactSaved;
        IFactProvider FactProvider { get; }
        /// <summary>
        /// The caller supplies both the new fact's id and its fact type id.
        /// </summary>
        IDbFact CreateFact(IDbDataObject dataObject, int id, int factTypeId);

        /// <summary>
        /// Creates a preferred fact. Will add it to the first person in the people list if the
        /// <paramref name="firstFactOfType"/> flag is true.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="factTypeId"></param>
        /// <param name="firstFactOfType"></param>
        /// <returns></returns>
        IDbFact CreateFactPreferred(IDbDataObject dataObject, int factTypeId, bool firstFactOfType);

        /// <summary>
        /// Builds a new fact from src under a different fact type, leaving src unchanged.
        /// </summary>
        IDbFact CreateFactByOriginalWithNewFactType(IDbFact src, int factTypeId);

        IDbFact Get(int id);

        IDbFact InsertObject(object[] data);

        bool SaveObject(IDbFact dbDO);

        bool RemoveObject(IDbFact dbDO);

        bool PersonHasAKA(int id);

        IEnumerable<int> PeopleWithAKA { get; }
        IList<IDbFact> GetAllFactsOfType(int factType);

        /* Preferred Facts */

        bool SetFactPreferred(IDbDataObject dataObject, IDbFact fact);
        /// <summary>
        /// This overload takes no owner argument, so the owning object must be resolvable from the
        /// fact.
        /// </summary>
        bool SetFactPreferred(IDbFact fact);

        IDbFact GetFactPreferred(IDbDataObject dataObject, int factTypeId);

        /// <summary>
        /// Pass one or more fact type ids to keep only facts of those types.
        /// </summary>
        IList<IDbFact> GetFacts(IDbDataObject dataObject, params int[] factTypeId);

        IList<IDbFact> GetFacts(IDbDataObject dataObject);
        IList<int> GetFactIDs(IDbDataObject dataObject);

        int GetFactCount(IDbDataObject dataObject);
        /// <summary>
        /// Counts only the facts whose type is among the ids given.
        /// </summary>
        int GetFactCount(IDbDataObject dataObject, params int[] factTypeId);
        ICollection<int> GetFactsAssociatedWithSource(int sourceId);
        /// <summary>
        /// Nullable because a fact may not belong to any relationship.
        /// </summary>
        int? GetAssociatedRelationship(int factId);
        bool AddPlace(IDbPlace place, IDbFact fact);
        IDbDataObject GetAssociatedObject(IDbFact fact);

        bool AddFact(IDbDataObject dataObject, IDbFact fact);

        bool HasDeathRelatedFact(IDbPerson person);

        bool ClearFactPreferred(IDbDataObject dataObject, int factTypeId);

        IList<IDbFact> GetPreferredFacts(IDbDataObject dataObject);
        IList<IDbFact> GetAssociatedFacts(IDbPlace place);
        int GetAssociatedWithPlaceFactsCount(int placeID);
        IList<IDbFact> GetAssociatedFacts(IDbSource source);

        /// <summary>
        /// Returns long ids, while GetFactIDs returns int ids.
        /// </summary>
        ISet<long> GetFactIDsAssociatedWithPerson(IDbPerson person);

        /// <summary>
        /// Counts facts across every person whose id is in the list.
        /// </summary>
        int GetFactCountAssociatedWithPersons(IList<int> personList);

        bool HasFactsWithPlacesLinkedToObject(IDbDataObject dataObject);

        IEnumerable<IDbFact> EnumerateAllObjects();

        /// <summary>
        /// Filters database table by sql filter, and executes the action on the filtered facts.
        /// </summary>
        /// <param name="action">The action that will be executed on the facts</param>
        /// <param name="sqlFilter">string representing an sql filter on this database table</param>
        /// <param name="parameters">parameters to select filter string, if any</param>
        void FilterAndProcess(Action<IDbFact> action, string sqlFilter, params object[] parameters);

        /// <summary>
        /// Fact types listed in excludeFactTypes are left out of the returned descriptions.
        /// </summary>
        IDictionary<string, int> GetFactDescriptions(int[] excludeFactTypes);

        IList<IDbFact> GetAll();

        /// <summary>
        /// Gets facts for a list of persons
        /// </summary>
        /// <param name="peopleIds">The id's of the people, if null then no filtering is done. If a person id is not in the db it is ignored</param>
        /// <param name="factTypeIds">Fact type id's to filter on. NULL no filtering, Empty set, no facts will be returned</param>
        /// <param name="onlyPreferred">Include only preferred facts</param>
        /// <returns></returns>
        IDictionary<int, IEnumerable<IDbFact>> GetFactsForPeople(IList<int> peopleIds, IList<int> factTypeIds = null, bool onlyPreferred = false);

        /// <summary>
        /// Return all facts for a given list of relationshipIds
        /// </summary>
        /// <param name="relationshipsIds"></param>
        /// <param name="factTypeIds"></param>
        /// <param name="onlyPreferred"></param>
        /// <returns></returns>
        IDictionary<int, IEnumerable<IDbFact>> GetFactsForRelationships(IList<int> relationshipsIds, IList<int> factTypeIds = null, bool onlyPreferred = false);

        /// <summary>
        /// Returns a list of person IDs and facts for those person IDs where the fact has a link to the given place.
        /// </summary>
        /// <param name="placeIds"></param>
        /// <returns></returns>
        IList<Tuple<IDbPerson, IDbFact>> GetPersonsFactsForPlace(IEnumerable<long> placeIds);
    }
}
