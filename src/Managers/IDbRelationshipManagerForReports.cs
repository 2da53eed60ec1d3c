/*
 * Declares one report query that maps int keys to sequences of int ids for a given list of person
 * ids.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbRelationshipManagerForReports
    {
        IDictionary<int, IEnumerable<int>> GetRelationshipsByPersonID(IList<int> lookupPersonsIDs);
    }
}
