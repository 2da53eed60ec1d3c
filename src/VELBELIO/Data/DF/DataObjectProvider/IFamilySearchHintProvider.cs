/*
 * Declares per-person bookkeeping of family search match hints, pairing a string match id with a
 * person id to read a match's status, the ignored, accepted and full match lists, and to accept,
 * ignore or remove matches. Unlike the other providers here it does not extend
 * IDataObjectProvider.
 */
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Match hints of the family search service, kept per person.</summary>
    public interface IFamilySearchHintProvider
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
