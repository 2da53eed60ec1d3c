using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Couples (the Relationship table).</summary>
    public class SQLiteRelationshipProvider : SQLiteDataObjectProvider, IRelationshipProvider, IRelationshipProviderForReports
    {
        public SQLiteRelationshipProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Relationship).Table)
        {
        }

        /// <summary>
        /// Clears partner ids that name no person, puts the husband first in couples stored as
        /// (female, male) (swapping their orders too), and clears preferred relationships of
        /// people that name a missing relationship or one they are not part of.
        /// </summary>
        public void FixRelationShips()
        {
            Execute("UPDATE Relationship SET Person1ID = ? WHERE IFNULL(Person1ID, 0) <> 0 AND Person1ID NOT IN (SELECT ID FROM Person)", 0);
            Execute("UPDATE Relationship SET Person2ID = ? WHERE IFNULL(Person2ID, 0) <> 0 AND Person2ID NOT IN (SELECT ID FROM Person)", 0);
            Execute("UPDATE Relationship SET Person1ID = Person2ID, Person2ID = Person1ID, Order1 = Order2, Order2 = Order1 " +
                    "WHERE (SELECT Sex FROM Person WHERE ID = Person1ID) = ? AND (SELECT Sex FROM Person WHERE ID = Person2ID) = ?",
                ((int)TaldaTor.Shared.Interfaces.Sex.Female).ToString(), ((int)TaldaTor.Shared.Interfaces.Sex.Male).ToString());
            Execute("UPDATE Person SET PreferredRelID = NULL WHERE IFNULL(PreferredRelID, 0) <> 0 AND NOT EXISTS " +
                    "(SELECT 1 FROM Relationship r WHERE r.ID = Person.PreferredRelID AND Person.ID IN (r.Person1ID, r.Person2ID))");
        }

        /// <summary>The partners of the relationship (ids above 0), Person1 first.</summary>
        public IList<long> GetPersonForRelationship(int relationshipId)
        {
            List<object[]> rows = QueryRows("SELECT Person1ID, Person2ID FROM Relationship WHERE ID = ?", relationshipId);
            return rows.Count == 0 ? new List<long>() : rows[0].Where(v => v != null).Select(SQLiteValues.ToInt64).Where(id => id > 0).ToList();
        }

        public void IterateRelationship(Action<long, long, long> callback, bool overrideCache)
        {
            foreach (object[] row in QueryRows("SELECT ID, IFNULL(Person1ID, 0), IFNULL(Person2ID, 0) FROM Relationship ORDER BY ID"))
            {
                callback(SQLiteValues.ToInt64(row[0]), SQLiteValues.ToInt64(row[1]), SQLiteValues.ToInt64(row[2]));
            }
        }

        /// <summary>The relationships of the people, in the husbands' spouse order (Order1) or the wives' (Order2).</summary>
        public IEnumerable<IDataObject> GetReleatedRelationships(IList<int> personIds, bool isSortedByWife)
        {
            string ids = IdList(personIds);
            return QueryObjects("(Person1ID IN (SELECT value FROM json_each(?)) OR Person2ID IN (SELECT value FROM json_each(?))) ORDER BY " +
                                (isSortedByWife ? "Person2ID, Order2, ID" : "Person1ID, Order1, ID"), ids, ids);
        }

        /// <summary>The relationship each person names as preferred (people without one are left out).</summary>
        public IDictionary<int, IDataObject> GetPreferredRelationships(IList<int> personIds)
        {
            var result = new Dictionary<int, IDataObject>();
            foreach (object[] row in QueryRows("SELECT p.ID, p.PreferredRelID FROM Person p JOIN Relationship r ON r.ID = p.PreferredRelID WHERE p.ID IN (SELECT value FROM json_each(?))", IdList(personIds)))
            {
                IDataObject relationship = GetObject(SQLiteValues.ToInt64(row[1]));
                if (relationship != null)
                {
                    result[(int)SQLiteValues.ToInt64(row[0])] = relationship;
                }
            }
            return result;
        }

        /// <summary>The relationships of each person (people without any are left out), in the person's spouse order.</summary>
        public IDictionary<int, IEnumerable<IDataObject>> GetPeopleRelationships(IList<int> personIds)
        {
            var result = new Dictionary<int, IEnumerable<IDataObject>>();
            IList<IDataObject> all = GetReleatedRelationships(personIds, false).ToList();
            foreach (int personId in personIds.Distinct())
            {
                List<IDataObject> own = all.Where(r => SQLiteValues.ToInt64(r["Person1ID"] ?? 0L) == personId || SQLiteValues.ToInt64(r["Person2ID"] ?? 0L) == personId)
                    .OrderBy(r => SQLiteValues.ToInt64((SQLiteValues.ToInt64(r["Person1ID"] ?? 0L) == personId ? r["Order1"] : r["Order2"]) ?? 0L)).ToList();
                if (own.Count > 0)
                {
                    result.Add(personId, own);
                }
            }
            return result;
        }

        public IEnumerable<int> GetRelationshipIdsByNoteId(int noteId)
        {
            return NoteOwnerIds(noteId, (int)NextDbUtil.TableID.Relationship).Select(id => (int)id).ToList();
        }

        /// <summary>The relationship ids of each person (people without any are left out).</summary>
        public IDictionary<int, IEnumerable<int>> GetRelationshipsByPersonID(IList<int> personIds)
        {
            return GetPeopleRelationships(personIds).ToDictionary(p => p.Key, p => (IEnumerable<int>)p.Value.Select(r => (int)r.ID).ToList());
        }
    }
}
