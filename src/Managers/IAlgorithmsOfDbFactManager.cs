/*
 * Declares two fact-and-citation searches, one over people and one over relationships, with the
 * same parameters: a list of person IDs and a flag that limits results to preferred facts.
 */
using System.Collections.Generic;

using VELBELIO.Data.NextDB.Managers.Data;

#region Media

namespace VELBELIO.Data.NextDB.Managers
{
  public interface IAlgorithmsOfDbFactManager
  {
    /// <summary>The PeopleFilter is optional and acts like an [OR]-list of PersonIDs.</summary>
    IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForPeople(
      IList<int> peopleFilter,
      bool amongPreferedFactsOnly);

    IList<FindFactAndCitationsForPersonSearchResult> FindFactAndCitationsForRelationships(
      IList<int> peopleFilter,
      bool amongPreferedFactsOnly);
  }
}
#endregion Media
