using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// The rows of one table of a SQLite tree file. Values read back have the CLR type of their
    /// column (Int32 int, Int64 long, Boolean bool, DateTime DateTime in UTC, String/Text string,
    /// Blob byte[], Guid Guid, Single float; NULL null). Filters are SQL WHERE fragments with '?'
    /// placeholders, run as "SELECT ... FROM Table WHERE fragment", so they may carry ORDER BY,
    /// LIMIT and sub-selects; a fragment that starts with ORDER BY, GROUP BY or LIMIT is appended
    /// without WHERE. Writes go to the file at once, so Commit has nothing to flush. Every failure
    /// of the file surfaces as DataIsNotAvailableException.
    ///
    /// Helpers for the table-specific providers (all take '?' parameters):
    /// <list type="bullet">
    /// <item><see cref="QueryObjects"/>(filter, ...): rows of this table matching a WHERE fragment.</item>
    /// <item><see cref="QueryObjectsSql"/>(sql, ...): rows of this table from a whole query whose select list is <see cref="SelectList"/>(alias).</item>
    /// <item><see cref="QueryIds"/>(sql, ...): the first column of every row as long.</item>
    /// <item><see cref="QueryScalar"/>(sql, ...): the first column of the first row (null when none).</item>
    /// <item><see cref="Execute"/>(sql, ...): a statement; the number of rows changed.</item>
    /// <item><see cref="QueryRows"/>(sql, ...): raw rows as object[] (stored values, NULL as null).</item>
    /// <item><see cref="NoteOwnerIds"/>, <see cref="TaggedIds"/>: ids of the records a note belongs to or a tag is on.</item>
    /// <item><see cref="Where"/>(filter): the filter as " WHERE ..." text; <see cref="Q"/>(name): a quoted identifier.</item>
    /// <item><see cref="IdList(IEnumerable{long})"/>(ids): the one parameter of "IN (SELECT value FROM json_each(?))".</item>
    /// </list>
    /// </summary>
    public class SQLiteDataObjectProvider : IDataObjectProvider
    {
        private const int PageSize = 500;

        private readonly Dictionary<string, DbColumn> _columns = new Dictionary<string, DbColumn>(StringComparer.OrdinalIgnoreCase);
        private readonly ColumnSet _allColumns;
        private Func<long, IDataObject> _externalCache;

        public SQLiteDataObjectProvider(SQLiteStorage storage, DbTable table)
        {
            Storage = storage;
            Table = table;
            foreach (DbColumn column in table.Columns)
            {
                if (!_columns.ContainsKey(column.Name))
                {
                    _columns.Add(column.Name, column);
                }
            }
            HasIdColumn = SQLiteSchema.HasIdColumn(table);
            _allColumns = new ColumnSet(table.TableName, table.Columns);
        }

        /// <summary>The file the table is in.</summary>
        public SQLiteStorage Storage { get; }

        /// <summary>The table layout: column i is element i of every full row.</summary>
        public DbTable Table { get; }

        /// <summary>Whether the table's first column "ID" is its row id; other tables are keyed by SQLite's rowid.</summary>
        public bool HasIdColumn { get; }

        /// <summary>The quoted table name.</summary>
        protected string QuotedTable => Q(Table.TableName);

        /// <summary>The column that identifies a row: "ID", or rowid in tables without one.</summary>
        protected string KeyColumn => HasIdColumn ? Q(Table.Columns[0].Name) : "rowid";

        public bool CreateObjectWithDirectAccessMode { get; set; }

        #region Create

        public long CreateObject()
        {
            return InsertRow(new Dictionary<string, object>()).RowId;
        }

        public void CreateObjectWithID(long id)
        {
            InsertRow(new Dictionary<string, object> { { "ID", id } });
        }

        /// <summary>Inserts a row; an "ID" above 0 is kept, otherwise the table assigns one. Keys that are not columns are ignored.</summary>
        public IDataObject CreateAndReturnObjectWithData(IDictionary<string, object> data)
        {
            return InsertRow(data ?? new Dictionary<string, object>());
        }

        /// <summary>Inserts a row from column values and returns it as read back from the table.</summary>
        protected SQLiteDataObject InsertRow(IDictionary<string, object> data)
        {
            var names = new List<string>();
            var values = new List<object>();
            foreach (KeyValuePair<string, object> pair in data)
            {
                DbColumn column = Column(pair.Key);
                if (column == null || names.Contains(Q(column.Name)))
                {
                    continue;
                }
                if (HasIdColumn && column == Table.Columns[0])
                {
                    if (pair.Value == null || SQLiteValues.ToInt64(SQLiteValues.ToDb(pair.Value)) <= 0)
                    {
                        continue;
                    }
                }
                if (pair.Value == null && !column.AllowDBNull)
                {
                    continue;
                }
                names.Add(Q(column.Name));
                values.Add(SQLiteValues.ToDb(pair.Value, column.Type));
            }
            string sql = names.Count == 0
                ? "INSERT INTO " + QuotedTable + " DEFAULT VALUES"
                : "INSERT INTO " + QuotedTable + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.Select(n => "?")) + ")";
            long rowId = Storage.Insert(sql, values.ToArray());
            SQLiteDataObject row = LoadRow(rowId, _allColumns);
            if (row == null)
            {
                throw new DataIsNotAvailableException("The row inserted into " + Table.TableName + " cannot be read back.");
            }
            Storage.NoteWritten(row);
            Providers.SQLiteDeletedProvider.NoteInserted(this, rowId);
            return row;
        }

        #endregion

        #region Read

        public bool ContainsObject(long id)
        {
            return QueryScalar("SELECT 1 FROM " + QuotedTable + " WHERE " + KeyColumn + " = ? LIMIT 1", id) != null;
        }

        /// <summary>The row with the id, null when there is none; a row the manager still holds is returned as it is.</summary>
        public IDataObject GetObject(long id)
        {
            IDataObject cached = _externalCache?.Invoke(id);
            if (cached != null && cached.State == DataObjectState.Added)
            {
                return cached;
            }
            return LoadRow(id, _allColumns);
        }

        /// <summary>The row with only the given columns (in that order), null when there is none.</summary>
        public IDataObject GetObject(long id, string[] columns)
        {
            if (columns == null || columns.Length == 0)
            {
                return GetObject(id);
            }
            return LoadRow(id, Columns(columns));
        }

        /// <summary>The values the row had when it was last read or saved.</summary>
        public IReadonlyDataObject GetObjectBeforeChanges(IDataObject dataObject)
        {
            var row = dataObject as DataObject;
            if (row != null)
            {
                return new ReadonlyRow(dataObject.ID, row.StoredValuesAsDictionary());
            }
            IDataObject stored = LoadRow(dataObject.ID, _allColumns);
            return new ReadonlyRow(dataObject.ID, stored != null ? stored.AsDictionary() : dataObject.AsDictionary());
        }

        /// <summary>Throws ArgumentNullException when no row matches.</summary>
        public long GetObjectIDByFilter(string filter, params object[] parameters)
        {
            IList<long> ids = QueryIds("SELECT " + KeyColumn + " FROM " + QuotedTable + Where(filter), parameters);
            if (ids.Count == 0)
            {
                throw new ArgumentNullException(nameof(filter), "No " + Table.TableName + " row matches the filter.");
            }
            return ids[0];
        }

        /// <summary>The first matching row, null when none.</summary>
        public IDataObject GetObjectByFilter(string filter, params object[] parameters)
        {
            return QueryObjects(filter, parameters).FirstOrDefault();
        }

        public IEnumerable<IDataObject> GetObjectsByFilter(string filter, params object[] parameters)
        {
            return QueryObjects(filter, parameters);
        }

        public IList<long> GetIdOfObjectsByFilter(string filter, bool useMainDb, params object[] parameters)
        {
            return QueryIds("SELECT " + KeyColumn + " FROM " + QuotedTable + Where(filter), parameters);
        }

        public long GetNumberOfObjectsByFilter(string filter, params object[] parameters)
        {
            return SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM (SELECT 1 FROM " + QuotedTable + Where(filter) + ")", parameters));
        }

        public long GetCount()
        {
            return SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM " + QuotedTable));
        }

        public void GetObjectsByFilter(bool useMainQueue, Func<long, bool> isCached, Action<IDataObject> onLoaded, string filter, params object[] parameters)
        {
            Deliver(QueryRows(SelectFrom(_allColumns) + Where(filter), parameters), isCached, onLoaded);
        }

        public void GetObjectsRange(bool useMainQueue, Func<long, bool> isCached, Action<IDataObject> onLoaded, long startIndex, long count)
        {
            Deliver(QueryRows(SelectFrom(_allColumns) + " ORDER BY " + KeyColumn + " LIMIT ? OFFSET ?", count, startIndex), isCached, onLoaded);
        }

        public void GetObjectsRangeByFilter(bool useMainQueue, Func<long, bool> isCached, Action<IDataObject> onLoaded, long startIndex, long count, string filter, params object[] parameters)
        {
            var all = new List<object>(parameters ?? new object[0]) { count, startIndex };
            Deliver(QueryRows("SELECT * FROM (" + SelectFrom(_allColumns) + Where(filter) + ") LIMIT ? OFFSET ?", all.ToArray()), isCached, onLoaded);
        }

        public void FilterAndProcess(Action<IDataObject> action, string filter, params object[] parameters)
        {
            foreach (IDataObject row in QueryObjects(filter, parameters))
            {
                action(row);
            }
        }

        /// <summary>The ids of every row, ascending.</summary>
        public IEnumerable<long> GetAllIDs()
        {
            return QueryIds("SELECT " + KeyColumn + " FROM " + QuotedTable + " ORDER BY " + KeyColumn);
        }

        /// <summary>Every row in id order, read lazily a page at a time; with columns, only those columns.</summary>
        public IEnumerable<IDataObject> EnumerateAllObjects(bool useNonMainAccessor = false, IList<string> columns = null)
        {
            ColumnSet set = columns == null || columns.Count == 0 ? _allColumns : Columns(columns);
            long last = long.MinValue;
            while (true)
            {
                List<object[]> rows = QueryRows(SelectFrom(set) + " WHERE " + QuotedTable + ".rowid > ? ORDER BY " + QuotedTable + ".rowid LIMIT ?", last, PageSize);
                foreach (object[] row in rows)
                {
                    last = SQLiteValues.ToInt64(row[0]);
                    yield return MakeObject(row, set);
                }
                if (rows.Count < PageSize)
                {
                    yield break;
                }
            }
        }

        /// <summary>Ids of the objects of this table linked to the media file through MediaLink (only ids present in linkTableName when given).</summary>
        public IList<long> GetObjectsIDLinkedToMediaFile(long mediaFileID, long linkTableID)
        {
            return GetObjectsIDLinkedToMediaFile(mediaFileID, linkTableID, null);
        }

        public IList<long> GetObjectsIDLinkedToMediaFile(long mediaFileID, long linkTableID, string linkTableName)
        {
            string sql = "SELECT DISTINCT LinkID FROM MediaLink WHERE MediaFileID = ? AND LinkTableID = ?";
            if (!string.IsNullOrEmpty(linkTableName))
            {
                sql += " AND LinkID IN (SELECT ID FROM " + Q(linkTableName) + ")";
            }
            return QueryIds(sql + " ORDER BY LinkID", mediaFileID, linkTableID);
        }

        /// <summary>Rows of this table tagged with the tag through TagLink.</summary>
        public IList<IDataObject> GetObjectsLinkedToTag(long tagID, long linkTableID)
        {
            return QueryObjects(KeyColumn + " IN (SELECT LinkID FROM TagLink WHERE TagID = ? AND LinkTableID = ?)", tagID, linkTableID);
        }

        public bool IsIdPresentAmongObjectsLinkedToTag(long tagID, long linkTableID, long objectID)
        {
            return QueryScalar("SELECT 1 FROM TagLink WHERE TagID = ? AND LinkTableID = ? AND LinkID = ? LIMIT 1", tagID, linkTableID, objectID) != null;
        }

        /// <summary>The latest value of a date column; DateTime.MinValue when the table is empty.</summary>
        public DateTime GetMaxDateTime(string columnName)
        {
            DbColumn column = Column(columnName);
            if (column == null)
            {
                throw new DataIsNotAvailableException("No column " + columnName + " in " + Table.TableName);
            }
            object value = QueryScalar("SELECT MAX(" + Q(column.Name) + ") FROM " + QuotedTable);
            return value == null ? DateTime.MinValue : (DateTime)SQLiteValues.FromDb(value, ColumnType.DateTime);
        }

        /// <summary>The highest SyncVersion in the table; 0 when it is empty or has no such column.</summary>
        public long GetMaxSyncVersion()
        {
            if (Column("SyncVersion") == null)
            {
                return 0;
            }
            object value = QueryScalar("SELECT MAX(SyncVersion) FROM " + QuotedTable);
            return value == null ? 0 : SQLiteValues.ToInt64(value);
        }

        #endregion

        #region Sorting

        public Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors)
        {
            return GetSorted(null, sortDescriptors?.ToList(), null, null);
        }

        /// <summary>
        /// Rows of this table (idField gives their id, the row id when null) ordered by the
        /// descriptors, over the table joined with the given tables and narrowed by the filter.
        /// </summary>
        public Task<IUpdatableSortedDataProvider> GetSorted(List<JoinedTableDescription> joinedTables, List<SortDescriptor> sortDescriptors, string filter, string idField, params object[] parameters)
        {
            return Task.Run<IUpdatableSortedDataProvider>(() =>
            {
                var from = new StringBuilder(QuotedTable);
                foreach (JoinedTableDescription join in joinedTables ?? new List<JoinedTableDescription>())
                {
                    string alias = string.IsNullOrEmpty(join.Alias) ? join.TableName : join.Alias;
                    from.Append(" LEFT JOIN ").Append(Q(join.TableName)).Append(" AS ").Append(Q(alias))
                        .Append(" ON ").Append(Q(alias)).Append('.').Append(Q(join.JoinColumn))
                        .Append(" = ").Append(Q(string.IsNullOrEmpty(join.BaseTable) ? Table.TableName : join.BaseTable)).Append('.').Append(Q(join.BaseColumn));
                }
                string id = string.IsNullOrEmpty(idField) ? QuotedTable + ".rowid" : QualifiedColumn(idField);
                return new SQLiteSortedDataProvider(this, id, from.ToString(), filter, parameters, sortDescriptors ?? new List<SortDescriptor>());
            });
        }

        /// <summary>A column of this table qualified with the table name, or the name as SQL text when it is not one.</summary>
        internal string QualifiedColumn(string name)
        {
            DbColumn column = Column(name);
            return column == null ? name : QuotedTable + "." + Q(column.Name);
        }

        /// <summary>The rows with the given ids, in that order (missing ids are left out); rows the manager holds are reused.</summary>
        internal IList<IDataObject> GetObjects(IList<long> ids)
        {
            var found = new Dictionary<long, IDataObject>();
            var toLoad = new List<long>();
            foreach (long id in ids)
            {
                IDataObject cached = _externalCache?.Invoke(id);
                if (cached != null && cached.State == DataObjectState.Added)
                {
                    found[id] = cached;
                }
                else
                {
                    toLoad.Add(id);
                }
            }
            for (int start = 0; start < toLoad.Count; start += PageSize)
            {
                List<long> page = toLoad.Skip(start).Take(PageSize).ToList();
                string sql = SelectFrom(_allColumns) + " WHERE " + QuotedTable + ".rowid IN (" + string.Join(", ", page.Select(p => "?")) + ")";
                foreach (object[] row in QueryRows(sql, page.Cast<object>().ToArray()))
                {
                    IDataObject dataObject = MakeObject(row, _allColumns);
                    found[SQLiteValues.ToInt64(row[0])] = dataObject;
                }
            }
            return ids.Where(found.ContainsKey).Select(id => found[id]).ToList();
        }

        #endregion

        public void SetExternalCacheDelegate(Func<long, IDataObject> getCached)
        {
            _externalCache = getCached;
        }

        /// <summary>Writes reach the file at once, so there is nothing pending to flush.</summary>
        public void Commit()
        {
        }

        #region Writes of row objects

        /// <summary>Stores changed column values of a row; a NOT NULL column set to null takes its default.</summary>
        internal void UpdateRow(long rowId, IDictionary<string, object> changes)
        {
            var names = new List<string>();
            var values = new List<object>();
            foreach (KeyValuePair<string, object> pair in changes)
            {
                DbColumn column = Column(pair.Key);
                if (column == null || (HasIdColumn && column == Table.Columns[0]))
                {
                    continue;
                }
                names.Add(Q(column.Name) + " = ?");
                values.Add(pair.Value == null && !column.AllowDBNull ? SQLiteValues.DefaultFor(column.Type) : SQLiteValues.ToDb(pair.Value, column.Type));
            }
            if (names.Count == 0)
            {
                return;
            }
            values.Add(rowId);
            if (Execute("UPDATE " + QuotedTable + " SET " + string.Join(", ", names) + " WHERE " + KeyColumn + " = ?", values.ToArray()) == 0)
            {
                throw new DataIsNotAvailableException("The " + Table.TableName + " row " + rowId + " no longer exists.");
            }
        }

        internal void DeleteRow(long rowId)
        {
            if (Execute("DELETE FROM " + QuotedTable + " WHERE " + KeyColumn + " = ?", rowId) > 0)
            {
                Providers.SQLiteDeletedProvider.NoteDeleted(this, rowId);
            }
        }

        #endregion

        #region Helpers for the table-specific providers

        /// <summary>Rows of this table (all columns) matching a WHERE fragment.</summary>
        protected IList<IDataObject> QueryObjects(string filter, params object[] parameters)
        {
            return QueryRows(SelectFrom(_allColumns) + Where(filter), parameters).Select(row => (IDataObject)MakeObject(row, _allColumns)).ToList();
        }

        /// <summary>Rows of this table from a whole query whose select list is SelectList(alias).</summary>
        protected IList<IDataObject> QueryObjectsSql(string sql, params object[] parameters)
        {
            return QueryRows(sql, parameters).Select(row => (IDataObject)MakeObject(row, _allColumns)).ToList();
        }

        /// <summary>The select list QueryObjectsSql expects: the row id and every column, qualified with alias (the table name when null).</summary>
        protected string SelectList(string alias)
        {
            return _allColumns.SelectList(alias == null ? QuotedTable : Q(alias));
        }

        /// <summary>The first column of every row as long (NULL rows are left out).</summary>
        protected IList<long> QueryIds(string sql, params object[] parameters)
        {
            return QueryRows(sql, parameters).Where(row => row[0] != null).Select(row => SQLiteValues.ToInt64(row[0])).ToList();
        }

        /// <summary>Ids of the records of table linkTableId the note belongs to.</summary>
        protected IList<long> NoteOwnerIds(int noteId, int linkTableId)
        {
            return QueryIds("SELECT LinkID FROM Note WHERE ID = ? AND LinkTableID = ?", noteId, linkTableId);
        }

        /// <summary>Ids of the records of table linkTableId tagged with the tag, ascending; at most limit when it is positive.</summary>
        protected IList<long> TaggedIds(int tagId, int linkTableId, int limit = 0)
        {
            return QueryIds("SELECT DISTINCT LinkID FROM TagLink WHERE TagID = ? AND LinkTableID = ? ORDER BY LinkID LIMIT ?", tagId, linkTableId, limit > 0 ? limit : -1);
        }

        protected object QueryScalar(string sql, params object[] parameters)
        {
            return Storage.ExecuteScalar(sql, parameters);
        }

        protected int Execute(string sql, params object[] parameters)
        {
            return Storage.ExecuteNonQuery(sql, parameters);
        }

        protected List<object[]> QueryRows(string sql, params object[] parameters)
        {
            return Storage.QueryRows(sql, parameters);
        }

        /// <summary>Ids as a JSON array, the one parameter of "IN (SELECT value FROM json_each(?))".</summary>
        internal static string IdList(IEnumerable<long> ids)
        {
            return "[" + string.Join(",", (ids ?? new long[0]).Select(id => id.ToString(System.Globalization.CultureInfo.InvariantCulture))) + "]";
        }

        internal static string IdList(IEnumerable<int> ids)
        {
            return IdList(ids?.Select(id => (long)id));
        }

        /// <summary>" WHERE filter", or " filter" when it starts with ORDER BY, GROUP BY or LIMIT; empty for no filter.</summary>
        protected static string Where(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return string.Empty;
            }
            string trimmed = filter.TrimStart();
            foreach (string keyword in new[] { "ORDER ", "GROUP ", "LIMIT " })
            {
                if (trimmed.StartsWith(keyword, StringComparison.OrdinalIgnoreCase))
                {
                    return " " + trimmed;
                }
            }
            return " WHERE " + filter;
        }

        /// <summary>A quoted SQL identifier.</summary>
        protected static string Q(string identifier)
        {
            return SQLiteSchema.Quote(identifier);
        }

        /// <summary>The column of this table with the name (case-insensitive), null when there is none.</summary>
        protected DbColumn Column(string name)
        {
            DbColumn column;
            return name != null && _columns.TryGetValue(name, out column) ? column : null;
        }

        #endregion

        #region Row building

        private string SelectFrom(ColumnSet set)
        {
            return "SELECT " + set.SelectList(QuotedTable) + " FROM " + QuotedTable;
        }

        private SQLiteDataObject LoadRow(long rowId, ColumnSet set)
        {
            List<object[]> rows = QueryRows(SelectFrom(set) + " WHERE " + QuotedTable + ".rowid = ?", rowId);
            return rows.Count == 0 ? null : MakeObject(rows[0], set);
        }

        private void Deliver(List<object[]> rows, Func<long, bool> isCached, Action<IDataObject> onLoaded)
        {
            foreach (object[] row in rows)
            {
                long id = SQLiteValues.ToInt64(row[0]);
                if (isCached == null || !isCached(id))
                {
                    onLoaded(MakeObject(row, _allColumns));
                }
            }
        }

        /// <summary>A row object from a raw row laid out as the row id followed by the set's columns.</summary>
        private SQLiteDataObject MakeObject(object[] raw, ColumnSet set)
        {
            var values = new object[set.Columns.Length];
            try
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = SQLiteValues.FromDb(raw[i + 1], set.Columns[i].Type);
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new DataIsNotAvailableException("A " + Table.TableName + " row holds a value of the wrong type: " + e.Message, e);
            }
            return new SQLiteDataObject(this, set.MetaData, values, SQLiteValues.ToInt64(raw[0]));
        }

        private ColumnSet Columns(IEnumerable<string> names)
        {
            var columns = new List<DbColumn>();
            foreach (string name in names)
            {
                DbColumn column = Column(name);
                if (column == null)
                {
                    throw new DataIsNotAvailableException("No column " + name + " in " + Table.TableName);
                }
                columns.Add(column);
            }
            return new ColumnSet(Table.TableName, columns.ToArray());
        }

        /// <summary>Columns read together: their layout for the row objects and their select list.</summary>
        private sealed class ColumnSet
        {
            public ColumnSet(string tableName, DbColumn[] columns)
            {
                Columns = columns;
                MetaData = new DataObjectMetaData(tableName, columns.Select(c => c.Name).ToList());
            }

            public DbColumn[] Columns { get; }

            public DataObjectMetaData MetaData { get; }

            public string SelectList(string qualifier)
            {
                return qualifier + ".rowid" + string.Concat(Columns.Select(c => ", " + qualifier + "." + Q(c.Name)));
            }
        }

        /// <summary>Stored values of a row, as GetObjectBeforeChanges returns them.</summary>
        private sealed class ReadonlyRow : IReadonlyDataObject
        {
            private readonly IDictionary<string, object> _values;

            public ReadonlyRow(long id, IDictionary<string, object> values)
            {
                ID = id;
                _values = values;
            }

            public long ID { get; }

            public IDictionary<string, object> AsDictionary()
            {
                return new Dictionary<string, object>(_values);
            }
        }

        #endregion
    }
}
