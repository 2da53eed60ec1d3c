/*
 * Declares two searches, one for people and one for relationships, each taking a person ID list
 * and a preferred-facts-only flag.
 */
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers.Data;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
	public interface IAlgorithmsOfDbFactManager
	{
		IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForPeople(IList<int> peopleFilter, bool amongPreferedFactsOnly);
		IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForRelationships(IList<int> peopleFilter, bool amongPreferedFactsOnly);
	}
}
