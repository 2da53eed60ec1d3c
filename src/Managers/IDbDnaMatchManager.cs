/*
 * Contract for fetching the DNA matches stored under a given DNA fact id.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbDnaMatchManager : IDbDataManager
    {
        IEnumerable<IDbDnaMatch> GetDnaMatches(long dnaFactId);
    }
}
