/*
 * Forwards every search-service hint call to the provider given at construction and returns its
 * results unchanged. This covers match status, the ignored, accepted and full match lists, and
 * accepting, ignoring and removing matches. The manager adds no caching, checks or state of its
 * own beyond holding that provider and the database reference.
 */
using VELBELIO.Data.DF.DataObjectProvider;
using System.Collections.Generic;


namespace VELBELIO.Data.NextDB.Managers
{
    public class DbSearchServiceHintManager : ISearcheServiceHint
    {
        private readonly IVelbelioDatabaseNext _nextDB;
        private ISearcheServiceHint _searchServiceHintProvider;

        public DbSearchServiceHintManager(IVelbelioDatabaseNext nextDB , ISearcheServiceHint searchServiceHintProvider)
        {
            _nextDB = nextDB;
            _searchServiceHintProvider = searchServiceHintProvider;
        }

        /// <summary>
        /// Private accessor used by every method; the field behind it is set only in the
        /// constructor.
        /// </summary>
        private ISearcheServiceHint SearchServiceHintProvider
        {
            get { return _searchServiceHintProvider; }
        }

        public SearchServiceMatchStatusType StatusForMatch(string matchID, long personID)
        {
            return this.SearchServiceHintProvider.StatusForMatch(matchID, personID);
        }

        public List<string> GetIgnoreListForPerson(long personID)
        {
            return this.SearchServiceHintProvider.GetIgnoreListForPerson(personID);
        }

        public List<string> GetAcceptedListForPerson(long personID)
        {
            return this.SearchServiceHintProvider.GetAcceptedListForPerson(personID);
        }

        public List<string> GetAllMatchesForPerson(long personID)
        {
            return this.SearchServiceHintProvider.GetAllMatchesForPerson(personID);
        }

        public bool AcceptMatchForPerson(string matchID, long personID)
        {
            return this.SearchServiceHintProvider.AcceptMatchForPerson(matchID, personID);
        }

        public bool IgnoreMatchForPerson(string matchID, long personID)
        {
            return this.SearchServiceHintProvider.IgnoreMatchForPerson(matchID, personID);
        }

        public void RemoveMatchForPerson(string matchID, long personID)
        {
            this.SearchServiceHintProvider.RemoveMatchForPerson(matchID, personID);
        }

        /// <summary>
        /// Takes an int person ID, where the other methods take long.
        /// </summary>
        public void RemoveMatchesForPerson(int personID)
        {
            this.SearchServiceHintProvider.RemoveMatchesForPerson(personID);
        }
    }
}
