using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Fact table.</summary>
    public interface IFactProvider : IDataObjectProvider
    {
        /// <summary>
        /// Clears Preferred on the facts of one type linked to one object, except
        /// <paramref name="ignoredFactId"/>; returns the ids of the facts changed.
        /// </summary>
        IList<long> ResetPreferredFlag(long linkId, long linkTableId, long factTypeId, long? ignoredFactId = null);
        void SetPreferredFlag(int factId);
        IList<long> GetAkaFactIDList();
        /// <summary>Facts keyed by the id of the person they belong to.</summary>
        IDictionary<int, IList<IDataObject>> GetFactsForPeople(IList<int> peopleIds, IList<int> factTypeIds, bool onlyPreferred);
        /// <summary>Facts keyed by the id of the relationship they belong to.</summary>
        IDictionary<int, IList<IDataObject>> GetFactsForRelationships(IList<int> relationshipIds, IList<int> factTypeIds, bool onlyPreferred);
        IList<long> GetFactsAssociatedWithSource(int sourceId);
        long? GetAssociatedRelationship(int factId);
        long GetFactCountAssociatedWithPersons(List<long> personIds);
        bool HasFactsWithPlacesLinkedToObject(int linkId, int linkTableId);
        /// <summary>Calls <paramref name="action"/> with each distinct description and its count.</summary>
        void ProcessFactDescription(Action<string, int> action, string filter, params object[] parameters);
        /// <summary>(PersonID, FactID) of the facts that use one of the places.</summary>
        IEnumerable<Tuple<long, long>> GetPeopleAndFactsForPlace(IEnumerable<long> placeIds);
        IEnumerable<long> GetFactIdsByPlaceId(int placeId);
        IEnumerable<long> GetFactIdsByNoteId(int noteId);
        IEnumerable<Tuple<long, string>> GetFactInfoForSpellCheck();
        /// <summary>(FactID, CitationID, PersonID) of the cited facts of the people.</summary>
        IEnumerable<Tuple<long, long, long>> FindFactAndCitationsForPeople(List<long> peopleIds, bool amongPreferredFactsOnly, bool useMainDb);
        /// <summary>(FactID, CitationID, PersonID) of the cited facts of the relationships.</summary>
        IEnumerable<Tuple<long, long, long>> FindFactAndCitationsForRelationships(List<long> relationshipIds, bool amongPreferredFactsOnly, bool useMainDb);
        /// <summary>The first fact from row <paramref name="rowId"/> on whose text matches: (fact id, row id); null when none.</summary>
        Tuple<long, long> FindFactsByRegexp(string regexp, int rowId);
    }
}
