/*
 * Reads places and finds which places are used by a person's facts or by the facts of
 * relationships that person is in. Facts are tied to an owner through LinkTableID and LinkID, so
 * each query binds a table id before the owner id. The usage report gathers both sources for many
 * people at once, then fetches each place's name and tree-wide fact count.
 */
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
    /// <summary>Places (the Place table).</summary>
    public class SQLitePlaceProvider : SQLiteDataObjectProvider, IPlaceProvider, IPlaceProviderForReports
    {
        public SQLitePlaceProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Place).Table)
        {
        }

        /// <summary>The places of the person's facts and of the facts of the person's relationships.</summary>
        public IEnumerable<long> GetPlacesAssociatedWithPerson(int personId)
        {
            return QueryIds(PersonPlaces + " ORDER BY 1", PersonParameters(personId));
        }

        public bool PersonHasAssociatedPlaces(int personId)
        {
            // A single row is enough to prove a place exists, so LIMIT 1 stops at the first.
            return QueryScalar("SELECT 1 FROM (" + PersonPlaces + ") LIMIT 1", PersonParameters(personId)) != null;
        }

        /// <summary>
        /// UNION drops duplicate place ids, and IFNULL(PlaceID, 0) &lt;&gt; 0 skips facts whose
        /// place is null or 0. The four ? marks bind in PersonParameters order.
        /// </summary>
        private const string PersonPlaces =
            "SELECT f.PlaceID FROM Fact f WHERE f.LinkTableID = ? AND f.LinkID = ? AND IFNULL(f.PlaceID, 0) <> 0 " +
            "UNION SELECT f.PlaceID FROM Fact f JOIN Relationship r ON r.ID = f.LinkID WHERE f.LinkTableID = ? AND ? IN (r.Person1ID, r.Person2ID) AND IFNULL(f.PlaceID, 0) <> 0";

        private static object[] PersonParameters(int personId)
        {
            return new object[] { (int)NextDbUtil.TableID.Person, personId, (int)NextDbUtil.TableID.Relationship, personId };
        }

        public IList<string> GetAllPlaceNames()
        {
            // Places with a null or empty name are left out, and the sort ignores case.
            return QueryRows("SELECT Name FROM Place WHERE IFNULL(Name, '') <> '' ORDER BY Name COLLATE NOCASE").Select(r => (string)r[0]).ToList();
        }

        /// <summary>
        /// The places the people's facts (and their couples' facts) use: id, name, those facts,
        /// the number of facts of the whole tree at the place, no coordinates or owner name (the
        /// Place table keeps none), and whether an unknown-named place is among them.
        /// </summary>
        public IEnumerable<(long ID, string Name, IEnumerable<long> FactIds, long TotalUsageCount, string PlaceCoordinates, string PlaceOwnerName, bool HasUnknown)> GetPlaceDataForPlaceUsageReport(IEnumerable<long> personIds)
        {
            string ids = IdList(personIds);
            // The same id list binds to all three json_each calls. UNION keeps a fact reached both
            // ways only once, and ORDER BY 1, 2 groups rows by place with fact ids ascending.
            List<object[]> rows = QueryRows(
                "SELECT f.PlaceID, f.ID FROM Fact f WHERE f.LinkTableID = ? AND f.LinkID IN (SELECT value FROM json_each(?)) AND IFNULL(f.PlaceID, 0) <> 0 " +
                "UNION SELECT f.PlaceID, f.ID FROM Fact f JOIN Relationship r ON r.ID = f.LinkID WHERE f.LinkTableID = ? AND IFNULL(f.PlaceID, 0) <> 0 " +
                "AND (r.Person1ID IN (SELECT value FROM json_each(?)) OR r.Person2ID IN (SELECT value FROM json_each(?))) ORDER BY 1, 2",
                (int)NextDbUtil.TableID.Person, ids, (int)NextDbUtil.TableID.Relationship, ids, ids);
            var result = new List<(long, string, IEnumerable<long>, long, string, string, bool)>();
            foreach (var place in rows.GroupBy(r => SQLiteValues.ToInt64(r[0])))
            {
                // The count covers every fact in the tree at this place, not only the chosen
                // people's.
                List<object[]> info = QueryRows("SELECT Name, (SELECT COUNT(*) FROM Fact WHERE PlaceID = Place.ID) FROM Place WHERE ID = ?", place.Key);
                if (info.Count == 0)
                {
                    // A place id with no Place row is left out of the report.
                    continue;
                }
                string name = info[0][0] as string;
                // HasUnknown is true for a null, empty or whitespace name.
                result.Add((place.Key, name, place.Select(r => SQLiteValues.ToInt64(r[1])).ToList(), SQLiteValues.ToInt64(info[0][1]), null, null, string.IsNullOrWhiteSpace(name)));
            }
            return result;
        }
    }
}
