using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using MyFamily.Shared.Interfaces;
using System;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for relationships, each joining two people.
    /// </summary>
    public interface IDbRelationshipManager : IDbDataManager
    {
		/// <summary>
		/// Raised in addition to the save events inherited from the base contract.
		/// </summary>
		event EventHandler<DataEventArgs> RelationshipSaved;
        IRelationshipProvider RelationshipProvider { get; }

        /// <summary>
        /// The id is assigned here; use CreateRelationshipWithID when the id must be set by the
        /// caller.
        /// </summary>
        IDbRelationship CreateRelationship(IDbPerson person1, IDbPerson person2);

        IDbRelationship CreateRelationshipWithID(int relationshipID, IDbPerson person1, IDbPerson person2);
    
        IDbRelationship Get(int id);

        IDbRelationship InsertObject(object[] data);

        bool SaveObject(IDbRelationship dbDO);

        bool RemoveObject(IDbRelationship dbDO);

        /// <summary>
        /// Get the total number of marriages in the database.
        /// </summary>
        int MarriageCount { get; }



        /// <summary>
        /// Returns the ids of the people that belong to the relationship.
        /// </summary>
        IList<int> GetPersonForRelationship(int relationshipId);

        /// <summary>
        /// Returns every relationship the given person takes part in.
        /// </summary>
        IList<IDbRelationship> GetRelationships(IDbPerson person);

        /// <summary>
        /// Returns the relationship that joins the two given people.
        /// </summary>
        IDbRelationship GetPeopleRelationship(int PersonID1, int PersonID2);

        /// <summary>
        /// Yields relationships one at a time instead of loading them all.
        /// </summary>
        IEnumerable<IDbRelationship> EnumerateAllObjects();

        /// <summary>
        /// Filters database table by sql filter, and executes the action on the filtered relationships.
        /// </summary>
        /// <param name="action">The action that will be executed on the relationships</param>
        /// <param name="sqlFilter">string representing an sql filter on this database table</param>
        /// <param name="parameters">parameters to select filter string, if any</param>
        void FilterAndProcess(Action<IDbRelationship> action, string sqlFilter, params object[] parameters);

        /// <summary>
        /// Passes raw values to the callback without loading relationship objects.
        /// </summary>
        void IterateRelationship(Action<Int64, Int64, Int64> callback);

        /// <summary>
        /// Use with caution this loads all the IDbRelationship in memory.
        /// </summary>
        /// <returns></returns>
        IList<IDbRelationship> GetAll();


        /// <summary>
        /// Returns all related relationships associated with the spouses found in the given lookupPersonIDs list
        /// </summary>
        /// <param name="lookupPersonIDs"></param>
        /// <returns></returns>
        IEnumerable<IDbRelationship> GetReleatedRelationshipsSync(IList<int> lookupPersonsIDs, bool isSortedByWife = false);

        /// <summary>
        /// Returns a list of IDbRelationship for each of the people passed in which is the prefrred one associated.
        /// NOTE The key is the person ID and the value is the related relationship object to the person.
        /// Example
        /// Two people are married Bob the person and Betty who he is married to.
        /// calling GetPreferredRelationships with a list containing Bob's ID would return a dictionary with one object a key of Bob's ID and the value 
        /// would be the joining relationship object for Bob and Bettys marriage.
        /// </summary>
        /// <param name="lookupPersonIDs"></param>
        /// <returns></returns>
        IDictionary<int, IDbRelationship> GetPreferredRelationships(IList<int> lookupPersonsIDs);

        /// <summary>
        /// This returns all relationships for a dictionary which is keyed off all the person ID for the lookupPersonIDs passed in.
        /// </summary>
        /// <param name="lookupPersonsIDs"></param>
        /// <returns></returns>
        IDictionary<int, IEnumerable<IDbRelationship>> GetPeopleRelationships(IList<int> lookupPersonsIDs);

        /// <summary>
        /// Attempts to create missing relationships.
        /// </summary>
        void FixRelationShips();
    }
}
