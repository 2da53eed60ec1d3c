using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// The members of the dynamic filters and person groups (the DynamicFilterPersons table): one
    /// row per filter, person and colour index. Colored and uncolored lists share the table (the
    /// colours are read from the filter), so the colored flags change nothing stored. Before a
    /// list changes, the persons it touches are reported to the filter provider's
    /// content-will-be-changed handlers.
    /// </summary>
    public class SQLiteDynamicFilterIdProvider : SQLiteDataObjectProvider, IDynamicFilterIdProvider
    {
        private const int RowsPerInsert = 300;

        private readonly Action<ContentChangedArgs> _contentWillBeChanged;

        public SQLiteDynamicFilterIdProvider(SQLiteStorage storage, Action<ContentChangedArgs> contentWillBeChanged)
            : base(storage, SQLiteSchema.DynamicFilterPersons)
        {
            _contentWillBeChanged = contentWillBeChanged;
        }

        /// <summary>(PersonID, ColorIndex) of the filter's members in the order they were stored.</summary>
        public IEnumerable<Tuple<long, long>> PersonsWithColorIndex(long filterId)
        {
            return QueryRows("SELECT PersonID, ColorIndex FROM DynamicFilterPersons WHERE FilterID = ? ORDER BY ID", filterId)
                .Select(r => Tuple.Create(r[0] == null ? 0L : SQLiteValues.ToInt64(r[0]), r[1] == null ? 0L : SQLiteValues.ToInt64(r[1])))
                .ToList();
        }

        public long GetCount(long filterId)
        {
            return SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM DynamicFilterPersons WHERE FilterID = ?", filterId));
        }

        public long GetCount(long filterId, int colorIndex)
        {
            return SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM DynamicFilterPersons WHERE FilterID = ? AND ColorIndex = ?", filterId, colorIndex));
        }

        public void DeleteAllRecords(long filterId, bool colored)
        {
            Announce(Members(filterId));
            Execute("DELETE FROM DynamicFilterPersons WHERE FilterID = ?", filterId);
        }

        public void InsertPersonGroupListWithColorIndex(long filterId, bool colored, IEnumerable<Tuple<long, long>> personsWithColorIndex)
        {
            List<Tuple<long, long>> rows = (personsWithColorIndex ?? Enumerable.Empty<Tuple<long, long>>()).ToList();
            Announce(rows.Select(r => r.Item1));
            using (IDQTransaction transaction = Storage.BeginTransaction(false, null))
            {
                Insert(filterId, rows);
                transaction.Commit();
            }
        }

        /// <summary>Replaces the filter's members with the given ones.</summary>
        public void UpdatePersonGroupListWithColorIndex(long filterId, bool colored, IEnumerable<Tuple<long, long>> personsWithColorIndex)
        {
            List<Tuple<long, long>> rows = (personsWithColorIndex ?? Enumerable.Empty<Tuple<long, long>>()).ToList();
            Announce(Members(filterId).Concat(rows.Select(r => r.Item1)));
            using (IDQTransaction transaction = Storage.BeginTransaction(false, null))
            {
                Execute("DELETE FROM DynamicFilterPersons WHERE FilterID = ?", filterId);
                Insert(filterId, rows);
                transaction.Commit();
            }
        }

        /// <summary>The filter got a colour: its members' colours change.</summary>
        public void GroupColorSet(long filterId)
        {
            Announce(Members(filterId));
        }

        /// <summary>The filter lost its colour: its members' colours change.</summary>
        public void GroupColorRemoved(long filterId)
        {
            Announce(Members(filterId));
        }

        private IEnumerable<long> Members(long filterId)
        {
            return QueryIds("SELECT PersonID FROM DynamicFilterPersons WHERE FilterID = ?", filterId);
        }

        private void Announce(IEnumerable<long> persons)
        {
            _contentWillBeChanged?.Invoke(new ContentChangedArgs { PersonsID = persons.Distinct().ToList() });
        }

        private void Insert(long filterId, List<Tuple<long, long>> rows)
        {
            for (int start = 0; start < rows.Count; start += RowsPerInsert)
            {
                List<Tuple<long, long>> page = rows.Skip(start).Take(RowsPerInsert).ToList();
                var parameters = new List<object>();
                foreach (Tuple<long, long> row in page)
                {
                    parameters.Add(filterId);
                    parameters.Add(row.Item1);
                    parameters.Add(row.Item2);
                }
                Execute("INSERT INTO DynamicFilterPersons (FilterID, PersonID, ColorIndex) VALUES " + string.Join(", ", page.Select(p => "(?, ?, ?)")), parameters.ToArray());
            }
        }
    }
}
