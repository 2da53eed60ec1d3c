/*
 * Declares per-person tracking of FamilySearch match hints, each keyed by a string match ID and a
 * person ID, with accept, ignore and remove operations and list queries.
 */
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbFamilySearchHintManager
    {
        FamilySearchMatchStatusType StatusForMatch(string matchID, long personID);
        List<string> GetIgnoreListForPerson(long personID);
        List<string> GetAcceptedListForPerson(long personID);
        List<string> GetAllMatchesForPerson(long personID);
        bool AcceptMatchForPerson(string matchID, long personID);
        bool IgnoreMatchForPerson(string matchID, long personID);
        void RemoveMatchForPerson(string matchID, long personID);
        void RemoveMatchesForPerson(int personID);
    }
}
