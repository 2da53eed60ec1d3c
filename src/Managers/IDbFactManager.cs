/*
 * Declares the contract for a manager of facts attached to data objects. It covers creating facts
 * for an object, loading, inserting, saving and removing them, and marking a fact of a given type
 * as preferred. It also covers queries for facts by owning object, fact type, place, source, note
 * and lists of person or relationship IDs. A second, separate interface holds a single report
 * query. The FactProvider property and FactSaved event sit alongside these calls.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>
	/// Also inherits IAlgorithmsOfDbFactManager, so implementers must supply its members as well.
	/// </summary>
	public interface IDbFactManager : IDbDataManager, IAlgorithmsOfDbFactManager
	{
		event EventHandler<DataEventArgs> FactSaved;
		
		IFactProvider FactProvider { get; }
		IDbFact CreateFact(IDbDataObject dataObject, int id, int factTypeId);
		/// <summary>
		/// firstFactOfType is required; factId defaults to 0.
		/// </summary>
		IDbFact CreateFactPreferred(IDbDataObject dataObject, int factTypeId, bool firstFactOfType, int factId = 0);
		IDbFact CreateFactByOriginalWithNewFactType(IDbFact src, int factTypeId);
		IDbFact Get(int id);
		IDbFact InsertObject(object[] data);
		bool SaveObject(IDbFact dbDO);
		bool RemoveObject(IDbFact dbDO);
		bool PersonHasAKA(int id);
		IEnumerable<int> PeopleWithAKA { get; }
		IList<IDbFact> GetAllFactsOfType(int factType);		
		/// <summary>
		/// The preferred-fact members work per object and fact type. The Set overloads take a fact,
		/// while GetFactPreferred and ClearFactPreferred take a factTypeId.
		/// </summary>
		bool SetFactPreferred(IDbDataObject dataObject, IDbFact fact);
		bool SetFactPreferred(IDbFact fact);
		IDbFact GetFactPreferred(IDbDataObject dataObject, int factTypeId);
		/// <summary>
		/// A call with only the data object binds to the non-params overload below, because C#
		/// prefers a candidate that applies in normal form over an expanded params form.
		/// GetFactCount follows the same rule.
		/// </summary>
		IList<IDbFact> GetFacts(IDbDataObject dataObject, params int[] factTypeId);
		IList<IDbFact> GetFacts(IDbDataObject dataObject);
		IList<int> GetFactIDs(IDbDataObject dataObject);
		int GetFactCount(IDbDataObject dataObject);
		int GetFactCount(IDbDataObject dataObject, params int[] factTypeId);
		ICollection<int> GetFactsAssociatedWithSource(int sourceId);
		/// <summary>
		/// Returns int?, so a fact may have no associated relationship.
		/// </summary>
		int? GetAssociatedRelationship(int factId);
		bool AddPlace(IDbPlace place, IDbFact fact);
		IDbDataObject GetAssociatedObject(IDbFact fact);
		bool AddFact(IDbDataObject dataObject, IDbFact fact);
		bool IsDeathRelatedFact(int factTypeId);
		bool HasDeathRelatedFact(IDbPerson person);
		bool ClearFactPreferred(IDbDataObject dataObject, int factTypeId);		
		IList<IDbFact> GetPreferredFacts(IDbDataObject dataObject);
		IList<IDbFact> GetAssociatedFacts(IDbPlace place);
		int GetAssociatedWithPlaceFactsCount(int placeID);
		IList<IDbFact> GetAssociatedFacts(IDbSource source);
		ISet<long> GetFactIDsAssociatedWithPerson(IDbPerson person);
		int GetFactCountAssociatedWithPersons(IList<int> personList);
		bool HasFactsWithPlacesLinkedToObject(IDbDataObject dataObject);
		IEnumerable<IDbFact> EnumerateAllObjects();
		/// <summary>
		/// The filter is passed as an SQL string with a separate params list of values, and the
		/// action receives IDbFact instances.
		/// </summary>
		void FilterAndProcess(Action<IDbFact> action, string sqlFilter, params object[] parameters);
		IDictionary<string, int> GetFactDescriptions(int[] excludeFactTypes);
		IList<IDbFact> GetAll();
		/// <summary>
		/// factTypeIds defaults to null and onlyPreferred to false. GetFactsForRelationships below
		/// has the same shape for relationship IDs.
		/// </summary>
		IDictionary<int, IEnumerable<IDbFact>> GetFactsForPeople(IList<int> peopleIds, IList<int> factTypeIds = null, bool onlyPreferred = false);
		IDictionary<int, IEnumerable<IDbFact>> GetFactsForRelationships(IList<int> relationshipsIds, IList<int> factTypeIds = null, bool onlyPreferred = false);
		IList<Tuple<IDbPerson, IDbFact>> GetPersonsFactsForPlace(IEnumerable<long> placeIds);
		IEnumerable<int> GetFactIdsByPlaceId(int placeId);
		IEnumerable<int> GetFactIdsByNoteId(int noteId);
		/// <summary>
		/// The caller supplies emailChecker, so what counts as a matching email is decided outside
		/// this manager.
		/// </summary>
		bool HasRelatedEmailFacts(IDbPerson person, Predicate<string> emailChecker);
		bool HasAnyDeathFact(IDbPerson person);
		bool HasAnyBirthFact(IDbPerson person);
	}

	/// <summary>
	/// Inherits neither IDbFactManager nor IDbDataManager, so implementers take it on separately.
	/// </summary>
	public interface IDbFactManagerForRepors
	{
		/// <summary>
		/// Will return Tuple of person ID and associated facts for each person in the given list that matches the criteria of an undocumented fact
		/// </summary>
		/// <param name="personIds">person ID for whom to gather information</param>
		/// <param name="preferredOnly">Only grab preferred facts</param>
		/// <returns>Tuple of person ID and associated facts for each person in the given list that matches the criteria of an undocumented fact</returns>
		IEnumerable<Tuple<int, IDbFact>> GetPersonFactsForUnDocumentedFactsReport(IEnumerable<int> personIds, bool preferredOnly);
	}
}
