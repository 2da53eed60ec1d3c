/*
 * Declares the relationship data manager. Relationships are created between two persons, fetched,
 * saved and removed. They can be queried per person, per pair of persons, or in bulk for lists of
 * person ids, and bulk results come back as dictionaries keyed by int. A provider and a save event
 * are also exposed.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbRelationshipManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> RelationshipSaved;
        IRelationshipProvider RelationshipProvider { get; }

        IDbRelationship CreateRelationship(IDbPerson person1, IDbPerson person2);
        /// <summary>
        /// The same as the line above, but with a relationship id chosen by the caller.
        /// </summary>
        IDbRelationship CreateRelationshipWithID(int relationshipID, IDbPerson person1, IDbPerson person2);
        IDbRelationship Get(int id);
        IDbRelationship InsertObject(object[] data);
        bool SaveObject(IDbRelationship dbDO);
        bool RemoveObject(IDbRelationship dbDO);

        int MarriageCount { get; }

        IList<int> GetPersonForRelationship(int relationshipId);

        IList<IDbRelationship> GetRelationships(IDbPerson person);
        /// <summary>
        /// Takes two int person ids and returns a single relationship object.
        /// </summary>
        IDbRelationship GetPeopleRelationship(int PersonID1, int PersonID2);

        IEnumerable<IDbRelationship> EnumerateAllObjects();
        /// <summary>
        /// sqlFilter is SQL text whose values are passed as params alongside it. action takes one
        /// relationship per call.
        /// </summary>
        void FilterAndProcess(Action<IDbRelationship> action, string sqlFilter, params object[] parameters);
        /// <summary>
        /// The callback receives three long values on each call.
        /// </summary>
        void IterateRelationship(Action<long, long, long> callback);

        IList<IDbRelationship> GetAll();

        /// <summary>
        /// Returns relationships for the listed person ids. isSortedByWife defaults to false.
        /// </summary>
        IEnumerable<IDbRelationship> GetReleatedRelationshipsSync(IList<int> lookupPersonsIDs, bool isSortedByWife = false);

        /// <summary>
        /// Maps each key to a single relationship, whereas the dictionary on the line below maps
        /// each key to a sequence of relationships.
        /// </summary>
        IDictionary<int, IDbRelationship> GetPreferredRelationships(IList<int> lookupPersonsIDs);

        IDictionary<int, IEnumerable<IDbRelationship>> GetPeopleRelationships(IList<int> lookupPersonsIDs);
        void FixRelationShips();
        IEnumerable<int> GetRelationshipIdsByNoteId(int noteId);
    }
}
