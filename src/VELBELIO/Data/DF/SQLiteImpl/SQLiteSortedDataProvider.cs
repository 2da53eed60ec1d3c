/*
 * Keeps the row ids of one SQLite query in memory, ordered by an ORDER BY clause built once from
 * the sort descriptors, and answers position and id lookups from that list. The constructor,
 * Update and UpdateRecord all go through Reload, which runs the query and hands the ids to
 * ApplyFilter. ApplyFilter removes repeated ids, applies the current id filter, and rebuilds both
 * the visible list and the id-to-position map. Searches run a second query with LIKE or REGEXP to
 * get the set of matching ids, then walk the visible list under the lock to turn those ids into
 * positions. The lists are replaced whole under _sync rather than edited in place. Predicates and
 * formatters registered for the ORDER BY are released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// The ids of a table's rows in the order of sort descriptors, read once and again on Update,
    /// optionally narrowed to (or cleared of) a set of ids; rows are read by index from the table.
    /// A descriptor sorts by a column, an SQL expression, an SQL function over a column (with its
    /// formatter and extra sub-selects as arguments) or PREDICATE_INT over the row id, with the
    /// collation and NULLS LAST order it names. Find* take a LIKE pattern or a regular expression
    /// on a column and answer indexes in the current order, -1 when nothing matches.
    /// </summary>
    public sealed class SQLiteSortedDataProvider : IUpdatableSortedDataProvider
    {
        /// <summary>
        /// CheckedName uses this to admit only plain identifiers as function and collation names,
        /// because those names are spliced into the SQL text. For example, "NOCASE" passes, while
        /// "x; y" or a name starting with a digit is refused.
        /// </summary>
        private static readonly Regex Identifier = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");

        private readonly SQLiteDataObjectProvider _provider;
        /// <summary>
        /// SQL expression selected as each row's id. Only the first column of each result row is
        /// read, as Int64, and rows with a null id are dropped.
        /// </summary>
        private readonly string _idExpression;
        private readonly string _from;
        /// <summary>
        /// Whitespace-only filters become null, so the SQL never gets an empty WHERE clause.
        /// </summary>
        private readonly string _filter;
        /// <summary>
        /// These values bind before the order parameters because WHERE comes before ORDER BY in the
        /// statement, so its '?' markers come first.
        /// </summary>
        private readonly object[] _filterParameters;
        private readonly string _orderBy;
        /// <summary>
        /// Values for the '?' markers in _orderBy, in the order they appear there.
        /// </summary>
        private readonly object[] _orderParameters;
        /// <summary>
        /// Keys that SQLiteFunctions gave out for predicates and formatters; Dispose releases them.
        /// </summary>
        private readonly List<string> _argumentKeys = new List<string>();
        private readonly object _sync = new object();
        /// <summary>
        /// Ids exactly as the query returned them, which may include the same id more than once.
        /// </summary>
        private List<long> _orderedIds = new List<long>();
        /// <summary>
        /// Distinct, filtered ids; a position in this list is the index that every public method
        /// uses.
        /// </summary>
        private List<long> _visibleIds = new List<long>();
        /// <summary>
        /// Inverse of _visibleIds, mapping id to position; rebuilt whenever _visibleIds changes.
        /// </summary>
        private Dictionary<long, int> _indexes = new Dictionary<long, int>();
        /// <summary>
        /// Null means no id filter is set.
        /// </summary>
        private HashSet<long> _filteredIds;
        /// <summary>
        /// Copy of the list exactly as given, returned by FilteredIds; empty when no filter is set.
        /// </summary>
        private List<long> _filteredIdList = new List<long>();

        internal SQLiteSortedDataProvider(SQLiteDataObjectProvider provider, string idExpression, string from, string filter, object[] filterParameters,
            IList<SortDescriptor> sortDescriptors)
        {
            _provider = provider;
            _idExpression = idExpression;
            _from = from;
            _filter = string.IsNullOrWhiteSpace(filter) ? null : filter;
            _filterParameters = filterParameters ?? new object[0];
            var orderParameters = new List<object>();
            // Null descriptors are skipped. OrderTerm appends its values to orderParameters in the
            // same order as its '?' markers.
            var terms = sortDescriptors.Where(d => d != null).Select(d => OrderTerm(d, orderParameters)).ToList();
            // The table's rowid is always the last sort key. Rows that tie on every descriptor
            // keep a fixed order, and with no descriptors the order is by rowid alone.
            terms.Add(SQLiteSchema.Quote(provider.Table.TableName) + ".rowid");
            _orderBy = string.Join(", ", terms);
            _orderParameters = orderParameters.ToArray();
            // The first query runs synchronously while the object is being constructed.
            Reload();
        }

        public long Count
        {
            get
            {
                lock (_sync)
                {
                    // Counts rows after the filter and after repeated ids are removed.
                    return _visibleIds.Count;
                }
            }
        }

        public IList<long> FilteredIds
        {
            get
            {
                lock (_sync)
                {
                    // Returns a copy, so callers cannot change the stored list.
                    return _filteredIdList.ToList();
                }
            }
        }

        public FilterMode FilterMode { get; private set; }

        public IDataObject GetObjectByIndex(int index)
        {
            // An index outside the visible range throws ArgumentOutOfRangeException before any row
            // is read.
            return _provider.GetObjects(new[] { GetObjectIdByIndex(index) }).FirstOrDefault();
        }

        public IList<IDataObject> FetchRange(int startIndex, int count)
        {
            List<long> ids;
            lock (_sync)
            {
                // Negative values are clamped to 0, and a range past the end is cut short. For
                // example, start -5 and count 10 over 3 rows gives positions 0..2. The ids are
                // copied under the lock, and the rows are fetched after it is released.
                ids = _visibleIds.Skip(Math.Max(0, startIndex)).Take(Math.Max(0, count)).ToList();
            }
            return _provider.GetObjects(ids);
        }

        public long GetIndexByObjectId(int objectId)
        {
            lock (_sync)
            {
                int index;
                // Returns -1 for an id that is filtered out or not in the query result.
                return _indexes.TryGetValue(objectId, out index) ? index : -1;
            }
        }

        public long GetObjectIdByIndex(int index)
        {
            lock (_sync)
            {
                if (index < 0 || index >= _visibleIds.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return _visibleIds[index];
            }
        }

        public IList<long> GetOrderedIDs()
        {
            lock (_sync)
            {
                return _visibleIds.ToList();
            }
        }

        public long FindFirstIndex(string fieldName, string pattern)
        {
            // Every Find call runs its match query again; this one searches forward from position
            // 0.
            return FirstIndex(Matching(fieldName, "LIKE", pattern), 0, 1);
        }

        public long FindNextIndex(string fieldName, string pattern, int index)
        {
            // Searches forward from the position after index; for example, index 4 starts at 5. A
            // start past the end returns -1.
            return FirstIndex(Matching(fieldName, "LIKE", pattern), index + 1, 1);
        }

        public long FindPrevIndex(string fieldName, string pattern, int index)
        {
            // Searches backward from index-1, so index 0 returns -1 straight away.
            return FirstIndex(Matching(fieldName, "LIKE", pattern), index - 1, -1);
        }

        public long FindFirstIndexRegexp(string fieldName, string regexp)
        {
            return FirstIndex(Matching(fieldName, "REGEXP", regexp), 0, 1);
        }

        public long FindNextIndexRegexp(string fieldName, string regexp, int index)
        {
            return FirstIndex(Matching(fieldName, "REGEXP", regexp), index + 1, 1);
        }

        public long FindPrevIndexRegexp(string fieldName, string regexp, int index)
        {
            return FirstIndex(Matching(fieldName, "REGEXP", regexp), index - 1, -1);
        }

        public Task<List<long>> FindAllIdx(string fieldName, string pattern)
        {
            return FindAllIdx(new[] { (fieldName, pattern) });
        }

        /// <summary>Ids, in the current order, of the rows matching every (field, LIKE pattern) pair.</summary>
        public Task<List<long>> FindAllIdx((string, string)[] fieldPatterns)
        {
            // Runs on a pool thread, with one match query for each pair.
            return Task.Run(() =>
            {
                HashSet<long> matching = null;
                foreach ((string field, string pattern) in fieldPatterns ?? new (string, string)[0])
                {
                    HashSet<long> ids = Matching(field, "LIKE", pattern);
                    // Keeps only the ids found by every pair so far; for example, {1,2,3} and
                    // {2,3,4} give {2,3}.
                    matching = matching == null ? ids : new HashSet<long>(matching.Where(ids.Contains));
                }
                lock (_sync)
                {
                    // A null or empty pair array gives an empty list. The result holds ids, not
                    // positions, in the current order.
                    return matching == null ? new List<long>() : _visibleIds.Where(matching.Contains).ToList();
                }
            });
        }

        /// <summary>
        /// Shows only the given ids (ShowFiltered) or all but them (Residence); a null list, or an
        /// empty one when emptyIdsListResetsFilter, removes the filter.
        /// </summary>
        public Task SetFilteredIds(List<long> filteredIds, FilterMode filterMode, bool emptyIdsListResetsFilter)
        {
            lock (_sync)
            {
                // The mode is stored even when the filter is removed.
                FilterMode = filterMode;
                // Null always clears the filter; an empty list clears it only with the flag.
                // Otherwise an empty ShowFiltered list shows nothing, and an empty list in the
                // other mode hides nothing.
                if (filteredIds == null || (filteredIds.Count == 0 && emptyIdsListResetsFilter))
                {
                    _filteredIds = null;
                    _filteredIdList = new List<long>();
                }
                else
                {
                    _filteredIds = new HashSet<long>(filteredIds);
                    _filteredIdList = filteredIds.ToList();
                }
                // Reapplies the filter to the ids already loaded, without running a query.
                ApplyFilter();
            }
            return Task.CompletedTask;
        }

        public Task Update(CancellationToken cancellationToken)
        {
            // The token only stops the task if it is cancelled before the task starts, because
            // Reload itself never checks it.
            return Task.Run(() => Reload(), cancellationToken);
        }

        /// <summary>A changed record can move anywhere in the order, so the order is read again.</summary>
        public void UpdateRecord(long recordID)
        {
            // Runs the whole query again synchronously on the calling thread.
            Reload();
        }

        /// <summary>Whether any shown row has a field value matching the regular expression.</summary>
        public bool? HasRowsByRegExp(string fieldName, string regexp)
        {
            HashSet<long> matching = Matching(fieldName, "REGEXP", regexp);
            lock (_sync)
            {
                // Matching rows hidden by the id filter do not count.
                return _visibleIds.Any(matching.Contains);
            }
        }

        public void Dispose()
        {
            foreach (string key in _argumentKeys)
            {
                // Clearing the list afterwards means a second Dispose releases nothing.
                SQLiteFunctions.ReleaseArgument(key);
            }
            _argumentKeys.Clear();
        }

        private void Reload()
        {
            // Filter values come before order values, following the order of '?' markers in the
            // statement.
            var parameters = _filterParameters.Concat(_orderParameters).ToArray();
            string sql = "SELECT " + _idExpression + " FROM " + _from + (_filter == null ? string.Empty : " WHERE " + _filter) + " ORDER BY " + _orderBy;
            // The query runs outside the lock, so readers keep seeing the old lists until the swap
            // below.
            List<long> ids = _provider.Storage.QueryRows(sql, parameters).Where(r => r[0] != null).Select(r => SQLiteValues.ToInt64(r[0])).ToList();
            lock (_sync)
            {
                _orderedIds = ids;
                ApplyFilter();
            }
        }

        private void ApplyFilter()
        {
            // Drops ids the query returned more than once.
            IEnumerable<long> visible = _orderedIds.Distinct();
            if (_filteredIds != null)
            {
                // ShowFiltered keeps only the listed ids; any other mode removes them.
                visible = FilterMode == FilterMode.ShowFiltered ? visible.Where(_filteredIds.Contains) : visible.Where(id => !_filteredIds.Contains(id));
            }
            _visibleIds = visible.ToList();
            _indexes = new Dictionary<long, int>(_visibleIds.Count);
            for (int i = 0; i < _visibleIds.Count; i++)
            {
                _indexes[_visibleIds[i]] = i;
            }
        }

        /// <summary>Ids (over the same tables and filter) whose field matches: "field LIKE ?" or "field REGEXP ?".</summary>
        private HashSet<long> Matching(string fieldName, string op, string pattern)
        {
            string field = _provider.QualifiedColumn(fieldName);
            // Filter values come first and the pattern last, matching the '?' markers in the
            // statement.
            var parameters = new List<object>(_filterParameters) { pattern };
            // The filter is wrapped in parentheses so an OR inside it cannot bind with the match.
            // For example, "a OR b" becomes "(a OR b) AND field LIKE ?". There is no ORDER BY,
            // because callers take the order from _visibleIds.
            string sql = "SELECT " + _idExpression + " FROM " + _from + " WHERE " + (_filter == null ? string.Empty : "(" + _filter + ") AND ") + field + " " + op + " ?";
            // Ids found here that are not visible are ignored by every caller.
            return new HashSet<long>(_provider.Storage.QueryRows(sql, parameters.ToArray()).Where(r => r[0] != null).Select(r => SQLiteValues.ToInt64(r[0])));
        }

        private long FirstIndex(HashSet<long> matching, int from, int step)
        {
            lock (_sync)
            {
                // Stops at either end of the list; a start outside the range returns -1 at once.
                for (int i = from; i >= 0 && i < _visibleIds.Count; i += step)
                {
                    if (matching.Contains(_visibleIds[i]))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>The ORDER BY term of one descriptor; values it needs are added to parameters.</summary>
        private string OrderTerm(SortDescriptor descriptor, List<object> allParameters)
        {
            // Collected separately so the NULLS LAST case can add these values twice.
            var parameters = new List<object>();
            string expression;
            // Precedence is SqlExpression first, then Predicate, then FunctionName, then the plain
            // column.
            if (!string.IsNullOrEmpty(descriptor.SqlExpression))
            {
                // Parentheses keep a compound expression together under CAST and COLLATE.
                expression = "(" + descriptor.SqlExpression + ")";
            }
            else if (descriptor.Predicate != null)
            {
                // Calls the function with the table's rowid and the key of the registered
                // predicate.
                expression = CheckedName(descriptor.FunctionName ?? "PREDICATE_INT") + "(" + SQLiteSchema.Quote(_provider.Table.TableName) + ".rowid, ?)";
                parameters.Add(Register(descriptor.Predicate));
            }
            else if (!string.IsNullOrEmpty(descriptor.FunctionName))
            {
                // Arguments are the column, the formatter key (null when there is no formatter),
                // then each extra sub-select. For example, F with one extra gives F(col, ?,
                // (query)).
                var arguments = new StringBuilder(_provider.QualifiedColumn(descriptor.PropertyName));
                arguments.Append(", ?");
                parameters.Add(descriptor.Formatter == null ? null : Register(descriptor.Formatter));
                foreach (SortDescriptor.ExtraQueryInfo extra in descriptor.Extras ?? new SortDescriptor.ExtraQueryInfo[0])
                {
                    arguments.Append(", (").Append(extra.Query).Append(')');
                }
                expression = CheckedName(descriptor.FunctionName) + "(" + arguments + ")";
            }
            else
            {
                expression = _provider.QualifiedColumn(descriptor.PropertyName);
            }
            // Numeric and Text wrap the expression in CAST so values compare as numbers or as
            // strings.
            if (descriptor.SortOrder == SortDescriptorSortOrder.Numeric)
            {
                expression = "CAST(" + expression + " AS REAL)";
            }
            else if (descriptor.SortOrder == SortDescriptorSortOrder.Text)
            {
                expression = "CAST(" + expression + " AS TEXT)";
            }
            string term = expression + (string.IsNullOrEmpty(descriptor.Collation) ? string.Empty : " COLLATE " + CheckedName(descriptor.Collation))
                + (descriptor.IsAscending ? " ASC" : " DESC");
            // Adds "(expr) IS NULL" as an earlier key. It yields 0 for non-null values and sorts
            // ascending, so nulls come last. The expression then appears twice, so its values are
            // added twice; for example "(F(c, ?)) IS NULL, F(c, ?) DESC" binds [k, k].
            if (descriptor.SortOrder == SortDescriptorSortOrder.NullsLast)
            {
                allParameters.AddRange(parameters);
                term = "(" + expression + ") IS NULL, " + term;
            }
            allParameters.AddRange(parameters);
            return term;
        }

        private string Register(object argument)
        {
            // The key is kept in _argumentKeys so Dispose can release it.
            string key = SQLiteFunctions.RegisterArgument(argument);
            _argumentKeys.Add(key);
            return key;
        }

        private static string CheckedName(string name)
        {
            if (!Identifier.IsMatch(name))
            {
                throw new DataIsNotAvailableException("Not an SQL function or collation name: " + name);
            }
            return name;
        }
    }
}
