/*
 * Records, for each person and match id, the status the user gave to a match from one search
 * service, in the SearchServiceHint table. Every query and write is narrowed to the service number
 * given at construction, so instances for different services can share the table without mixing
 * rows. Accepting and ignoring share one update-or-insert step, and the three list methods share
 * one query builder that optionally filters by status. The remove methods delete rows outright
 * instead of resetting their status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Matches one search service found for people, with the status the user gave them (the
    /// SearchServiceHint table, one service number per provider instance).
    /// </summary>
    public class SQLiteSearchServiceHintProvider : ISearcheServiceHint
    {
        private readonly SQLiteStorage _storage;
        private readonly int _service;

        public SQLiteSearchServiceHintProvider(SQLiteStorage storage, int service)
        {
            _storage = storage;
            _service = service;
        }

        /// <summary>The status of the match; None when it is not stored.</summary>
        public SearchServiceMatchStatusType StatusForMatch(string matchID, long personID)
        {
            // When several rows share the service, person and match, the one with the lowest ID
            // decides. No matching row gives a null scalar, which maps to None.
            object status = _storage.ExecuteScalar("SELECT Status FROM SearchServiceHint WHERE Service = ? AND PersonID = ? AND MatchID = ? ORDER BY ID LIMIT 1",
                _service, personID, matchID);
            return status == null ? SearchServiceMatchStatusType.None : (SearchServiceMatchStatusType)SQLiteValues.ToInt64(status);
        }

        public List<string> GetIgnoreListForPerson(long personID)
        {
            return Matches(personID, SearchServiceMatchStatusType.Ignored);
        }

        public List<string> GetAcceptedListForPerson(long personID)
        {
            return Matches(personID, SearchServiceMatchStatusType.Accepted);
        }

        public List<string> GetAllMatchesForPerson(long personID)
        {
            // A null status drops the Status condition, so every distinct match id the person has
            // for this service is returned, whatever its status.
            return Matches(personID, null);
        }

        public bool AcceptMatchForPerson(string matchID, long personID)
        {
            return SetStatus(matchID, personID, SearchServiceMatchStatusType.Accepted);
        }

        public bool IgnoreMatchForPerson(string matchID, long personID)
        {
            return SetStatus(matchID, personID, SearchServiceMatchStatusType.Ignored);
        }

        public void RemoveMatchForPerson(string matchID, long personID)
        {
            // Deletes every row of this match for the person and service, duplicates included.
            _storage.ExecuteNonQuery("DELETE FROM SearchServiceHint WHERE Service = ? AND PersonID = ? AND MatchID = ?", _service, personID, matchID);
        }

        public void RemoveMatchesForPerson(int personID)
        {
            // Removes every match of the person, but only those of this instance's service.
            _storage.ExecuteNonQuery("DELETE FROM SearchServiceHint WHERE Service = ? AND PersonID = ?", _service, personID);
        }

        private List<string> Matches(long personID, SearchServiceMatchStatusType? status)
        {
            // The Status condition and its parameter are added together. This keeps the
            // placeholders and the parameter array the same length: two without a status, three
            // with one.
            string sql = "SELECT DISTINCT MatchID FROM SearchServiceHint WHERE Service = ? AND PersonID = ?" + (status == null ? string.Empty : " AND Status = ?");
            object[] parameters = status == null ? new object[] { _service, personID } : new object[] { _service, personID, status.Value };
            // Convert.ToString turns a null match id into an empty string rather than null.
            return _storage.QueryRows(sql, parameters).Select(row => Convert.ToString(row[0])).ToList();
        }

        private bool SetStatus(string matchID, long personID, SearchServiceMatchStatusType status)
        {
            // The update runs first and changes every row of the match, duplicates included. Only
            // when it changes no row is a new row inserted, so an existing match keeps its ID.
            if (_storage.ExecuteNonQuery("UPDATE SearchServiceHint SET Status = ? WHERE Service = ? AND PersonID = ? AND MatchID = ?", status, _service, personID, matchID) == 0)
            {
                _storage.ExecuteNonQuery("INSERT INTO SearchServiceHint (Service, PersonID, MatchID, Status) VALUES (?, ?, ?, ?)", _service, personID, matchID, status);
            }
            // The result is true whichever branch ran.
            return true;
        }
    }
}
