using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// The family circle of a person: everyone at most FamilyCircleLevel steps away along parent,
    /// child and spouse links (the person not included), sorted by name, age or ID (the New
    /// order). Rows carry the FamilyCircleFields columns: ID, Name (FullName) and Age (years from
    /// birth to death or to now, NULL when the birth year is unknown). The deepest level anybody
    /// is found at is MaxFamilyCircleLevel.
    /// </summary>
    internal sealed class SQLiteFamilyCircleSortedProvider : SQLiteRowsSortedProvider, IFamilyCircleSortedProvider
    {
        private const string Age =
            "CASE WHEN IFNULL(\"Person\".BirthDateYear, 0) = 0 THEN NULL ELSE IFNULL(NULLIF(\"Person\".DeathDateYear, 0), CAST(strftime('%Y', 'now') AS INTEGER)) - \"Person\".BirthDateYear END";

        private static readonly DataObjectMetaData RowLayout =
            new DataObjectMetaData("FamilyCircle", new[] { FamilyCircleFields.IDTitle, FamilyCircleFields.NameTitle, FamilyCircleFields.AgeTitle });

        private readonly SQLitePersonProvider _people;
        private readonly SortDescriptor _sort;
        private readonly Dictionary<long, int> _distances;

        public SQLiteFamilyCircleSortedProvider(SQLitePersonProvider people, long personId, int level, SortDescriptor sort)
        {
            _people = people;
            _sort = sort;
            PersonId = personId;
            _distances = Distances(people.Kinship(), personId);
            MaxFamilyCircleLevel = _distances.Count == 0 ? 0 : _distances.Values.Max();
            FamilyCircleLevel = level;
            Replace(Sorted(level));
        }

        public long PersonId { get; }

        public int FamilyCircleLevel { get; private set; }

        public int MaxFamilyCircleLevel { get; }

        /// <summary>Steps from the person to everyone reachable (breadth first).</summary>
        private static Dictionary<long, int> Distances(Dictionary<long, HashSet<long>> steps, long personId)
        {
            var distances = new Dictionary<long, int>();
            var queue = new Queue<long>();
            queue.Enqueue(personId);
            var seen = new HashSet<long> { personId };
            while (queue.Count > 0)
            {
                long current = queue.Dequeue();
                int distance = current == personId ? 0 : distances[current];
                HashSet<long> next;
                if (!steps.TryGetValue(current, out next))
                {
                    continue;
                }
                foreach (long other in next.Where(seen.Add))
                {
                    distances[other] = distance + 1;
                    queue.Enqueue(other);
                }
            }
            return distances;
        }

        private SQLiteSortedDataProvider Sorted(int level)
        {
            var members = _distances.Where(d => d.Value <= level).Select(d => d.Key);
            var sort = new List<SortDescriptor>();
            if (_sort != null && _sort.PropertyName == FamilyCircleFields.AgeTitle)
            {
                sort.Add(new SortDescriptor(_sort.IsAscending, Age, SortDescriptorSortOrder.NullsLast));
            }
            else if (_sort != null && _sort.PropertyName == FamilyCircleFields.IDTitle)
            {
                sort.Add(_sort);
            }
            sort.Add(new SortDescriptor("FullName", _sort == null || _sort.IsAscending, SortDescriptorSortOrder.Default, "NOCASE"));
            return new SQLiteSortedDataProvider(_people, "\"Person\".rowid", "\"Person\"", "\"Person\".ID IN (SELECT value FROM json_each(?))",
                new object[] { SQLiteDataObjectProvider.IdList(members) }, sort);
        }

        public Task SetFamilyCircleLevel(int level)
        {
            return Task.Run(() =>
            {
                Replace(Sorted(level));
                FamilyCircleLevel = level;
            });
        }

        /// <summary>A person's name or birth year changed: the order is read again.</summary>
        public void UpdatePersonInfo(long id, string name, int year)
        {
            UpdateRecord(id);
        }

        protected override IList<IDataObject> Rows(IList<long> ids)
        {
            Dictionary<long, object[]> rows = _people.Storage.QueryRows(
                "SELECT \"Person\".ID, \"Person\".FullName, " + Age + " FROM Person AS \"Person\" WHERE \"Person\".ID IN (SELECT value FROM json_each(?))",
                SQLiteDataObjectProvider.IdList(ids)).ToDictionary(r => SQLiteValues.ToInt64(r[0]));
            return ids.Where(rows.ContainsKey)
                .Select(id => (IDataObject)new Row(RowLayout, rows[id][0], rows[id][1], rows[id][2] == null ? null : (object)(int)SQLiteValues.ToInt64(rows[id][2])))
                .ToList();
        }

        /// <summary>The Person column behind a FamilyCircleFields name.</summary>
        protected override string Column(string field)
        {
            return field == FamilyCircleFields.NameTitle ? "FullName" : field == FamilyCircleFields.AgeTitle ? Age : field;
        }
    }
}
