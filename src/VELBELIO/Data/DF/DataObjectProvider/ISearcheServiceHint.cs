using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Match hints of an outside search service, kept per person: accepted, ignored or open.</summary>
    public interface ISearcheServiceHint
    {
        SearchServiceMatchStatusType StatusForMatch(string matchID, long personID);
        List<string> GetIgnoreListForPerson(long personID);
        List<string> GetAcceptedListForPerson(long personID);
        List<string> GetAllMatchesForPerson(long personID);
        bool AcceptMatchForPerson(string matchID, long personID);
        bool IgnoreMatchForPerson(string matchID, long personID);
        void RemoveMatchForPerson(string matchID, long personID);
        void RemoveMatchesForPerson(int personID);
    }
}
