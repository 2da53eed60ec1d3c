/*
 * Lists people in sorted order, with each person's non-preferred Name facts adding extra rows. It
 * does this by handing a SQLiteSortedDataProvider a UNION query in place of the Person table.
 * Person rows carry their own non-negative rowid, and alternate-name rows carry the negated fact
 * id. PersonOf turns any row id back into a person id, costing one Fact lookup for each negative
 * id. Most members forward to the sorted provider; those returning ids or objects map them through
 * PersonOf, and the filter members translate between person ids and the mixed row ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// People sorted by descriptors on Person columns, where every alternate name (a Name fact
    /// that is not preferred) adds one more row for its person, sorted by that name. The sorted
    /// provider reads a union of the people and their alternate names in which an alternate-name
    /// row has the negated fact id as its id; its object is the person.
    /// </summary>
    internal sealed class SQLitePersonWithAkaSortedProvider : ISortedPersonDataProvider
    {
        /// <summary>
        /// Supplies the Person column list, the storage used for Fact lookups, and the person
        /// object returned for every row.
        /// </summary>
        private readonly SQLitePersonProvider _people;
        private readonly SQLiteSortedDataProvider _sorted;

        public SQLitePersonWithAkaSortedProvider(SQLitePersonProvider people, IList<SortDescriptor> sortDescriptors)
        {
            _people = people;
            // The two array values bind in order to the two ? marks in the union's WHERE clause,
            // LinkTableID first and then FactTypeID, so their order must match the SQL.
            _sorted = new SQLiteSortedDataProvider(people, "\"Person\".rowid", Union(people), null,
                new object[] { (int)NextDbUtil.TableID.Person, TaldaTor.Shared.FactTypeData.Name }, sortDescriptors);
        }

        /// <summary>The people and their alternate names as one table named Person; its parameters are the person table id and the name fact type.</summary>
        private static string Union(SQLitePersonProvider people)
        {
            // Name text is split at slashes: given is the trimmed text before the first '/', or
            // the whole text (empty when null) if there is no slash.
            const string given = "TRIM(CASE INSTR(f.Text, '/') WHEN 0 THEN IFNULL(f.Text, '') ELSE SUBSTR(f.Text, 1, INSTR(f.Text, '/') - 1) END)";
            const string rest = "SUBSTR(f.Text, INSTR(f.Text, '/') + 1)";
            // Family is the trimmed text between the first and second '/', or empty without a
            // slash; searching rest || '/' also copes with a missing closing slash. "John /Smith/
            // Jr" gives FullName "John Smith" and FullNameReversed "Smith, John", while "John"
            // alone gives "John" for both.
            const string family = "TRIM(CASE INSTR(f.Text, '/') WHEN 0 THEN '' ELSE SUBSTR(" + rest + ", 1, INSTR(" + rest + " || '/', '/') - 1) END)";
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "GivenName", given },
                { "FamilyName", family },
                { "FullName", "TRIM(" + given + " || ' ' || " + family + ")" },
                { "FullNameReversed", "CASE WHEN " + family + " = '' THEN " + given + " ELSE " + family + " || ', ' || " + given + " END" }
            };
            // Both halves of the UNION ALL need the same columns in the same order, so both come
            // from the Person column list. Alternate rows replace only the four name columns,
            // matched case-insensitively, and copy every other column from the person.
            var columns = people.Table.Columns.Select(c => SQLiteSchema.Quote(c.Name)).ToList();
            var akaColumns = people.Table.Columns.Select(c => names.ContainsKey(c.Name) ? names[c.Name] + " AS " + SQLiteSchema.Quote(c.Name) : "p." + SQLiteSchema.Quote(c.Name));
            return "(SELECT p.rowid AS rowid, " + string.Join(", ", columns.Select(c => "p." + c)) + " FROM Person p " +
                   "UNION ALL SELECT -f.ID AS rowid, " + string.Join(", ", akaColumns) + " FROM Fact f JOIN Person p ON p.ID = f.LinkID " +
                   "WHERE f.LinkTableID = ? AND f.FactTypeID = ? AND f.Preferred = 0) AS \"Person\"";
        }

        public long Count => _sorted.Count;

        /// <summary>
        /// Negative ids are alternate-name rows, so only person row ids are reported.
        /// </summary>
        public IList<long> FilteredIds => _sorted.FilteredIds.Where(id => id >= 0).ToList();

        public FilterMode FilterMode => _sorted.FilterMode;

        public bool IsAKARecord(int index)
        {
            return _sorted.GetObjectIdByIndex(index) < 0;
        }

        public void UpdateAKARecord(int akaRecordID)
        {
            _sorted.UpdateRecord(akaRecordID);
        }

        /// <summary>The index of the person's own row; with considerAka the first row of the person, own or alternate.</summary>
        public long GetIndexByPersonId(int personId, bool considerAka)
        {
            long own = _sorted.GetIndexByObjectId(personId);
            if (!considerAka)
            {
                return own;
            }
            // With considerAka the whole ordered list is scanned, and each negative id costs a
            // Fact query in PersonOf; if no row maps to the person, the own-row index is returned.
            IList<long> ids = _sorted.GetOrderedIDs();
            for (int i = 0; i < ids.Count; i++)
            {
                if (PersonOf(ids[i]) == personId)
                {
                    return i;
                }
            }
            return own;
        }

        public IDataObject GetObjectByIndex(int index)
        {
            // An alternate-name row yields its person's object, not the name fact.
            return _people.GetObject(PersonOf(_sorted.GetObjectIdByIndex(index)));
        }

        public IList<IDataObject> FetchRange(int startIndex, int count)
        {
            // A negative start or count is clamped to zero, and each id in the range is mapped to
            // its person before loading.
            return _sorted.GetOrderedIDs().Skip(Math.Max(0, startIndex)).Take(Math.Max(0, count)).Select(id => _people.GetObject(PersonOf(id))).ToList();
        }

        public long GetIndexByObjectId(int objectId)
        {
            // The id is passed through unchanged, so a person id finds that person's own row and
            // never an alternate one.
            return _sorted.GetIndexByObjectId(objectId);
        }

        /// <summary>The person id of the row (of the person's alternate name for an alternate-name row).</summary>
        public long GetObjectIdByIndex(int index)
        {
            return PersonOf(_sorted.GetObjectIdByIndex(index));
        }

        public IList<long> GetOrderedIDs()
        {
            return _sorted.GetOrderedIDs().Select(PersonOf).ToList();
        }

        public long FindFirstIndex(string fieldName, string pattern) => _sorted.FindFirstIndex(fieldName, pattern);

        public long FindNextIndex(string fieldName, string pattern, int index) => _sorted.FindNextIndex(fieldName, pattern, index);

        public long FindPrevIndex(string fieldName, string pattern, int index) => _sorted.FindPrevIndex(fieldName, pattern, index);

        public long FindFirstIndexRegexp(string fieldName, string regexp) => _sorted.FindFirstIndexRegexp(fieldName, regexp);

        public long FindNextIndexRegexp(string fieldName, string regexp, int index) => _sorted.FindNextIndexRegexp(fieldName, regexp, index);

        public long FindPrevIndexRegexp(string fieldName, string regexp, int index) => _sorted.FindPrevIndexRegexp(fieldName, regexp, index);

        public Task<List<long>> FindAllIdx(string fieldName, string pattern) => _sorted.FindAllIdx(fieldName, pattern);

        public Task<List<long>> FindAllIdx((string, string)[] fieldPatterns) => _sorted.FindAllIdx(fieldPatterns);

        /// <summary>Filters by person ids; the alternate-name rows of the people go with them.</summary>
        public Task SetFilteredIds(List<long> filteredIds, FilterMode filterMode, bool emptyIdsListResetsFilter)
        {
            List<long> rows = filteredIds;
            // Null or empty lists go on unchanged, so emptyIdsListResetsFilter keeps its meaning.
            // Otherwise the negated ids of these people's non-preferred Name facts are appended so
            // their alternate rows pass the filter.
            if (filteredIds != null && filteredIds.Count > 0)
            {
                rows = filteredIds.Concat(_people.Storage.QueryRows(
                        "SELECT -ID FROM Fact WHERE LinkTableID = ? AND FactTypeID = ? AND Preferred = 0 AND LinkID IN (SELECT value FROM json_each(?))",
                        (int)NextDbUtil.TableID.Person, TaldaTor.Shared.FactTypeData.Name, SQLiteDataObjectProvider.IdList(filteredIds))
                    .Select(r => SQLiteValues.ToInt64(r[0]))).ToList();
            }
            return _sorted.SetFilteredIds(rows, filterMode, emptyIdsListResetsFilter);
        }

        public Task Update(CancellationToken cancellationToken) => _sorted.Update(cancellationToken);

        public void UpdateRecord(long recordID) => _sorted.UpdateRecord(recordID);

        public bool? HasRowsByRegExp(string fieldName, string regexp) => _sorted.HasRowsByRegExp(fieldName, regexp);

        public void Dispose()
        {
            _sorted.Dispose();
        }

        private long PersonOf(long rowId)
        {
            if (rowId >= 0)
            {
                return rowId;
            }
            object person = _people.Storage.ExecuteScalar("SELECT LinkID FROM Fact WHERE ID = ?", -rowId);
            // If the fact no longer exists the scalar is null and 0 is returned.
            return person == null ? 0 : SQLiteValues.ToInt64(person);
        }
    }
}
