/*
 * Passes FamilySearch hint operations for a person straight through to an
 * IFamilySearchHintProvider, with no caching, validation or exception handling of its own. A match
 * is identified by a string match ID together with a person ID. Matches can be accepted, ignored
 * or removed, and each method returns exactly what the provider returns.
 */
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbFamilySearchHintManager : IDbFamilySearchHintManager
    {
        private readonly IVelbelioDatabaseNext _nextDB;
        private IFamilySearchHintProvider _familySearchHintProvider;

        public DbFamilySearchHintManager(IVelbelioDatabaseNext nextDB, IFamilySearchHintProvider familySearchHintProvider)
        {
            _nextDB = nextDB;
            _familySearchHintProvider = familySearchHintProvider;
        }

        public IFamilySearchHintProvider FamilySearchHintProvider
        {
            get { return _familySearchHintProvider; }
        }

        #region IDbFamilySearchHintManager implementation

        /// <summary>
        /// The status comes entirely from the provider; any exception the provider throws reaches
        /// the caller unchanged.
        /// </summary>
        public FamilySearchMatchStatusType StatusForMatch(string matchID, long personID)
        {
            return FamilySearchHintProvider.StatusForMatch(matchID, personID);
        }

        /// <summary>
        /// The ignore list, accepted list and full match list are separate provider calls, so each
        /// one is a separate query and not a view of a shared result.
        /// </summary>
        public List<string> GetIgnoreListForPerson(long personID)
        {
            return FamilySearchHintProvider.GetIgnoreListForPerson(personID);
        }

        public List<string> GetAcceptedListForPerson(long personID)
        {
            return FamilySearchHintProvider.GetAcceptedListForPerson(personID);
        }

        public List<string> GetAllMatchesForPerson(long personID)
        {
            return FamilySearchHintProvider.GetAllMatchesForPerson(personID);
        }

        public bool AcceptMatchForPerson(string matchID, long personID)
        {
            return FamilySearchHintProvider.AcceptMatchForPerson(matchID, personID);
        }

        public bool IgnoreMatchForPerson(string matchID, long personID)
        {
            return FamilySearchHintProvider.IgnoreMatchForPerson(matchID, personID);
        }

        /// <summary>
        /// Removes one match for the person, while RemoveMatchesForPerson below removes them all
        /// for a person given as an int.
        /// </summary>
        public void RemoveMatchForPerson(string matchID, long personID)
        {
            FamilySearchHintProvider.RemoveMatchForPerson(matchID, personID);
        }

        public void RemoveMatchesForPerson(int personID)
        {
            FamilySearchHintProvider.RemoveMatchesForPerson(personID);
        }

        #endregion
    }
}
