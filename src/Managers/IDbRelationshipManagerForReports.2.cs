using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// This version is for the reporting section ONLY so when reporting was using velbelio
    /// it uses the main database to share in the common velbelio memory layer.
    /// </summary>
    public interface IDbRelationshipManagerForReports
    {
        /// <summary>
        /// Returns a dictionary of relationships where the Key of the dictionary is the id of the passed in person.
        /// The value is an enumerable list of all the relationship id's that use the ID as its parent. I.E person ID 1 is
        /// used in three relationships.
        /// </summary>
        /// <param name="lookupPersonsIDs"></param>
        /// <returns></returns>
        IDictionary<int, IEnumerable<int>> GetRelationshipsByPersonID(IList<int> lookupPersonsIDs);
    }
}
