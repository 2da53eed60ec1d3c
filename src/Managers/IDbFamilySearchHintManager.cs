/*
 * Declares per-person bookkeeping of external match IDs, which are strings, covering status
 * lookup, accepted and ignored lists, and removal.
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
		/// <summary>
		/// Takes an int personID, while every other member takes long.
		/// </summary>
		void RemoveMatchesForPerson(int personID);
	}
}
