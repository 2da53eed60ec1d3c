using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.SQLiteImpl.DataObjectProvider;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Facts (the Fact table) of people and relationships.</summary>
    public class SQLiteFactProvider : SQLiteDataObjectProvider, IFactProvider, IFactProviderForReports
    {
        public SQLiteFactProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Fact).Table)
        {
        }

        /// <summary>
        /// Clears Preferred on the facts of one type linked to one object, except
        /// <paramref name="ignoredFactId"/>; returns the ids of the facts changed.
        /// </summary>
        public IList<long> ResetPreferredFlag(long linkId, long linkTableId, long factTypeId, long? ignoredFactId = null)
        {
            const string filter = "LinkID = ? AND LinkTableID = ? AND FactTypeID = ? AND Preferred <> 0 AND ID <> ?";
            object[] parameters = { linkId, linkTableId, factTypeId, ignoredFactId ?? 0 };
            IList<long> ids = QueryIds("SELECT ID FROM Fact WHERE " + filter, parameters);
            if (ids.Count > 0)
            {
                Execute("UPDATE Fact SET Preferred = ? WHERE " + filter, new object[] { false }.Concat(parameters).ToArray());
            }
            return ids;
        }

        private static int PersonTable => (int)NextDbUtil.TableID.Person;

        private static int RelationshipTable => (int)NextDbUtil.TableID.Relationship;

        private static int FactTable => (int)NextDbUtil.TableID.Fact;

        public void SetPreferredFlag(int factId)
        {
            Execute("UPDATE Fact SET Preferred = ? WHERE ID = ?", true, factId);
        }

        /// <summary>The people with an alternate name: a Name fact that is not preferred.</summary>
        public IList<long> GetAkaFactIDList()
        {
            return QueryIds("SELECT DISTINCT LinkID FROM Fact WHERE LinkTableID = ? AND FactTypeID = ? AND Preferred = 0 ORDER BY LinkID",
                PersonTable, TaldaTor.Shared.FactTypeData.Name);
        }

        public IDictionary<int, IList<IDataObject>> GetFactsForPeople(IList<int> peopleIds, IList<int> factTypeIds, bool onlyPreferred)
        {
            return FactsOf(PersonTable, peopleIds, factTypeIds, onlyPreferred);
        }

        public IDictionary<int, IList<IDataObject>> GetFactsForRelationships(IList<int> relationshipIds, IList<int> factTypeIds, bool onlyPreferred)
        {
            return FactsOf(RelationshipTable, relationshipIds, factTypeIds, onlyPreferred);
        }

        /// <summary>The facts of the owners (all types when factTypeIds is null or empty), keyed by owner; owners without facts are left out.</summary>
        private IDictionary<int, IList<IDataObject>> FactsOf(int linkTable, IList<int> ownerIds, IList<int> factTypeIds, bool onlyPreferred)
        {
            string filter = "LinkTableID = ? AND LinkID IN (SELECT value FROM json_each(?))";
            var parameters = new List<object> { linkTable, IdList(ownerIds) };
            if (factTypeIds != null && factTypeIds.Count > 0)
            {
                filter += " AND FactTypeID IN (SELECT value FROM json_each(?))";
                parameters.Add(IdList(factTypeIds));
            }
            if (onlyPreferred)
            {
                filter += " AND Preferred <> 0";
            }
            return QueryObjects(filter + " ORDER BY LinkID, ID", parameters.ToArray())
                .GroupBy(f => (int)SQLiteValues.ToInt64(f["LinkID"]))
                .ToDictionary(g => g.Key, g => (IList<IDataObject>)g.ToList());
        }

        /// <summary>Facts cited by the citation.</summary>
        public IList<long> GetFactsAssociatedWithSource(int sourceId)
        {
            return QueryIds("SELECT DISTINCT LinkID FROM SourceLink WHERE SourceID = ? AND LinkTableID = ? ORDER BY LinkID", sourceId, FactTable);
        }

        /// <summary>The relationship the fact belongs to; null for facts of people.</summary>
        public long? GetAssociatedRelationship(int factId)
        {
            IList<long> ids = QueryIds("SELECT LinkID FROM Fact WHERE ID = ? AND LinkTableID = ?", factId, RelationshipTable);
            return ids.Count == 0 ? (long?)null : ids[0];
        }

        public long GetFactCountAssociatedWithPersons(List<long> personIds)
        {
            return SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM Fact WHERE LinkTableID = ? AND LinkID IN (SELECT value FROM json_each(?))",
                PersonTable, IdList(personIds)));
        }

        public bool HasFactsWithPlacesLinkedToObject(int linkId, int linkTableId)
        {
            return QueryScalar("SELECT 1 FROM Fact WHERE LinkID = ? AND LinkTableID = ? AND IFNULL(PlaceID, 0) <> 0 LIMIT 1", linkId, linkTableId) != null;
        }

        /// <summary>Each distinct non-empty fact text (description) of the facts matching the filter, with the number of facts carrying it.</summary>
        public void ProcessFactDescription(Action<string, int> action, string filter, params object[] parameters)
        {
            string where = "IFNULL(Text, '') <> ''" + (string.IsNullOrWhiteSpace(filter) ? string.Empty : " AND (" + filter + ")");
            foreach (object[] row in QueryRows("SELECT Text, COUNT(*) FROM Fact WHERE " + where + " GROUP BY Text ORDER BY Text", parameters))
            {
                action((string)row[0], (int)SQLiteValues.ToInt64(row[1]));
            }
        }

        /// <summary>(PersonID, FactID) of the people's facts at the places, and of their couples' facts there (one row per partner).</summary>
        public IEnumerable<Tuple<long, long>> GetPeopleAndFactsForPlace(IEnumerable<long> placeIds)
        {
            string places = IdList(placeIds);
            return QueryRows(
                "SELECT f.LinkID, f.ID FROM Fact f WHERE f.LinkTableID = ? AND f.PlaceID IN (SELECT value FROM json_each(?)) " +
                "UNION SELECT p.ID, f.ID FROM Fact f JOIN Relationship r ON r.ID = f.LinkID JOIN Person p ON p.ID IN (r.Person1ID, r.Person2ID) " +
                "WHERE f.LinkTableID = ? AND f.PlaceID IN (SELECT value FROM json_each(?)) ORDER BY 1, 2",
                PersonTable, places, RelationshipTable, places)
                .Select(r => Tuple.Create(SQLiteValues.ToInt64(r[0]), SQLiteValues.ToInt64(r[1]))).ToList();
        }

        public IEnumerable<long> GetFactIdsByPlaceId(int placeId)
        {
            return QueryIds("SELECT ID FROM Fact WHERE PlaceID = ? ORDER BY ID", placeId);
        }

        public IEnumerable<long> GetFactIdsByNoteId(int noteId)
        {
            return NoteOwnerIds(noteId, FactTable);
        }

        public IEnumerable<Tuple<long, string>> GetFactInfoForSpellCheck()
        {
            return QueryRows("SELECT ID, Text FROM Fact WHERE IFNULL(Text, '') <> '' AND FactTypeID NOT IN (?, ?) ORDER BY ID",
                    TaldaTor.Shared.FactTypeData.Name, TaldaTor.Shared.FactTypeData.Sex)
                .Select(r => Tuple.Create(SQLiteValues.ToInt64(r[0]), (string)r[1])).ToList();
        }

        public IEnumerable<Tuple<long, long, long>> FindFactAndCitationsForPeople(List<long> peopleIds, bool amongPreferredFactsOnly, bool useMainDb)
        {
            return FactsAndCitations(PersonTable, peopleIds, amongPreferredFactsOnly);
        }

        /// <summary>(FactID, CitationID, RelationshipID) of the cited facts of the relationships.</summary>
        public IEnumerable<Tuple<long, long, long>> FindFactAndCitationsForRelationships(List<long> relationshipIds, bool amongPreferredFactsOnly, bool useMainDb)
        {
            return FactsAndCitations(RelationshipTable, relationshipIds, amongPreferredFactsOnly);
        }

        /// <summary>(FactID, CitationID, OwnerID) of the cited facts of the owners, records of table ownerTable.</summary>
        private IEnumerable<Tuple<long, long, long>> FactsAndCitations(int ownerTable, List<long> ownerIds, bool amongPreferredFactsOnly)
        {
            return QueryRows(
                "SELECT f.ID, l.SourceID, f.LinkID FROM Fact f JOIN SourceLink l ON l.LinkID = f.ID AND l.LinkTableID = ? " +
                "WHERE f.LinkTableID = ? AND f.LinkID IN (SELECT value FROM json_each(?))" + (amongPreferredFactsOnly ? " AND f.Preferred <> 0" : string.Empty) + " ORDER BY f.LinkID, f.ID, l.ID",
                FactTable, ownerTable, IdList(ownerIds))
                .Select(r => Tuple.Create(SQLiteValues.ToInt64(r[0]), SQLiteValues.ToInt64(r[1]), SQLiteValues.ToInt64(r[2])))
                .ToList();
        }

        /// <summary>The first fact, from row id rowId on, whose text matches the regular expression: (fact id, row id); null when none.</summary>
        public Tuple<long, long> FindFactsByRegexp(string regexp, int rowId)
        {
            List<object[]> rows = QueryRows("SELECT ID, rowid FROM Fact WHERE rowid >= ? AND Text REGEXP ? ORDER BY rowid LIMIT 1", rowId, regexp);
            return rows.Count == 0 ? null : Tuple.Create(SQLiteValues.ToInt64(rows[0][0]), SQLiteValues.ToInt64(rows[0][1]));
        }

        /// <summary>The people's facts (preferred ones only when asked) that no citation links to, with their person id.</summary>
        public IEnumerable<Tuple<int, IDataObject>> GetPersonFactsForUnDocumentedFactsReport(IEnumerable<int> personIds, bool preferredOnly)
        {
            return QueryObjects(
                    "LinkTableID = ? AND LinkID IN (SELECT value FROM json_each(?))" + (preferredOnly ? " AND Preferred <> 0" : string.Empty) +
                    " AND NOT EXISTS (SELECT 1 FROM SourceLink l WHERE l.LinkID = Fact.ID AND l.LinkTableID = ?) ORDER BY LinkID, ID",
                    PersonTable, IdList(personIds), FactTable)
                .Select(f => Tuple.Create((int)SQLiteValues.ToInt64(f["LinkID"]), f)).ToList();
        }
    }
}
