using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Relationship table.</summary>
    public interface IRelationshipProvider : IDataObjectProvider
    {
        /// <summary>Repairs relationship rows whose persons are stored in the wrong order or missing.</summary>
        void FixRelationShips();
        IList<long> GetPersonForRelationship(int relationshipId);
        /// <summary>Calls <paramref name="callback"/> with (ID, Person1ID, Person2ID) of every relationship.</summary>
        void IterateRelationship(Action<long, long, long> callback, bool overrideCache);
        IEnumerable<IDataObject> GetReleatedRelationships(IList<int> personIds, bool isSortedByWife);
        /// <summary>The preferred relationship of each person, keyed by person id.</summary>
        IDictionary<int, IDataObject> GetPreferredRelationships(IList<int> personIds);
        /// <summary>The relationships of each person, keyed by person id.</summary>
        IDictionary<int, IEnumerable<IDataObject>> GetPeopleRelationships(IList<int> personIds);
        IEnumerable<int> GetRelationshipIdsByNoteId(int noteId);
    }
}
