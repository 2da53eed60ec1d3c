/*
 * Implements ISearcheServiceHint by passing each call unchanged to another ISearcheServiceHint
 * supplied to the constructor. Callers holding this manager therefore reach the provider's
 * per-person match hints: statuses, lists of match ID strings, and accept, ignore and remove
 * actions. Results are returned exactly as the provider produces them. No caching, checking or
 * exception handling is added, so provider errors reach the caller as thrown.
 */
using System.Collections.Generic;
using VELBELIO.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB.Managers
{
  public class DbSearchServiceHintManager : ISearcheServiceHint
  {
    private readonly IVelbelioDatabaseNext _nextDB;
    private ISearcheServiceHint _searchServiceHintProvider;

    public DbSearchServiceHintManager(IVelbelioDatabaseNext nextDB, ISearcheServiceHint searchServiceHintProvider)
    {
      _nextDB = nextDB;
      _searchServiceHintProvider = searchServiceHintProvider;
    }

    /// <summary>
    /// Every public method goes through this accessor rather than the field.
    /// </summary>
    private ISearcheServiceHint SearchServiceHintProvider
    {
      get { return _searchServiceHintProvider; }
    }

    /// <summary>
    /// The status is looked up for one match ID and one person together, so the same match can have
    /// different statuses for different persons.
    /// </summary>
    public SearchServiceMatchStatusType StatusForMatch(string matchID, long personID)
    {
      return SearchServiceHintProvider.StatusForMatch(matchID, personID);
    }

    public List<string> GetIgnoreListForPerson(long personID)
    {
      return SearchServiceHintProvider.GetIgnoreListForPerson(personID);
    }

    public List<string> GetAcceptedListForPerson(long personID)
    {
      return SearchServiceHintProvider.GetAcceptedListForPerson(personID);
    }
    public List<string> GetAllMatchesForPerson(long personID)
    {
      return SearchServiceHintProvider.GetAllMatchesForPerson(personID);
    }

    /// <summary>
    /// The bool outcome is the provider's own; this layer does not inspect or change it.
    /// </summary>
    public bool AcceptMatchForPerson(string matchID, long personID)
    {
      return SearchServiceHintProvider.AcceptMatchForPerson(matchID, personID);
    }

    public bool IgnoreMatchForPerson(string matchID, long personID)
    {
      return SearchServiceHintProvider.IgnoreMatchForPerson(matchID, personID);
    }

    public void RemoveMatchForPerson(string matchID, long personID)
    {
      SearchServiceHintProvider.RemoveMatchForPerson(matchID, personID);
    }

    /// <summary>
    /// Takes an int person ID, unlike the other methods, which take long, and clears all of that
    /// person's matches in one provider call.
    /// </summary>
    public void RemoveMatchesForPerson(int personID)
    {
      SearchServiceHintProvider.RemoveMatchesForPerson(personID);
    }
  }
}
