/*
 * Wraps one SQLite connection to a tree file and handles opening or creating the file, running
 * statements, nested transactions, copying, compacting, and checking metadata links between
 * tables. Every statement goes through Run. Run checks that the file is open, binds values as
 * positional parameters, logs the statement, and turns SQLite and format errors into
 * DataIsNotAvailableException. ExecuteNonQuery and Insert raise Written after an INSERT, UPDATE or
 * DELETE that changed rows. Open transactions form a stack: the outermost uses BEGIN and COMMIT,
 * the ones inside it are savepoints, and only the innermost may end. Open must succeed before any
 * statement runs, and Close rolls back whatever is still open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// A tree file kept in one SQLite database over one Mono.Data.Sqlite connection. Every
    /// statement runs under one lock (the change-log cleaner works on a pool thread), takes its
    /// values as '?' parameters and is written to the log stream while logging is on. Writes go
    /// straight to the file; transactions nest as savepoints of the outermost one.
    /// </summary>
    public class SQLiteStorage : IVelbelioFileDatabase
    {
        /// <summary>
        /// The 16-byte header that every SQLite 3 database file begins with, including the trailing
        /// NUL.
        /// </summary>
        private static readonly byte[] SqliteHeader = Encoding.ASCII.GetBytes("SQLite format 3\0");

        private readonly object _sync = new object();
        /// <summary>
        /// Written into newly created files; a null version becomes FileDescriptor(0, 0).
        /// </summary>
        private readonly FileDescriptor _version;
        private readonly bool _readOnly;
        /// <summary>
        /// Stack of open transactions with the outermost at index 0; only the last one may commit
        /// or roll back.
        /// </summary>
        private readonly List<SQLiteTransaction> _transactions = new List<SQLiteTransaction>();
        /// <summary>
        /// Null while closed; Run refuses every statement in that state.
        /// </summary>
        private SqliteConnection _connection;
        private SQLiteProviderManager _providers;
        private ILogStream _logStream;
        /// <summary>
        /// Never reset, so savepoint names stay unique for this object: sp1, sp2, and so on.
        /// </summary>
        private int _savepointCounter;

        /// <param name="fileName">The tree file; created on Open when it does not exist.</param>
        /// <param name="version">The file format version written into new files.</param>
        /// <param name="readOnly">Opens the file read-only; a missing file is then not created.</param>
        public SQLiteStorage(string fileName, FileDescriptor version, bool readOnly = false)
        {
            FileName = fileName;
            _version = version ?? new FileDescriptor(0, 0);
            _readOnly = readOnly;
        }

        public string FileName { get; }

        public bool IsOpen
        {
            get
            {
                lock (_sync)
                {
                    return _connection != null;
                }
            }
        }

        public bool IsReadOnly => _readOnly;

        /// <summary>The file format version stored in the open file.</summary>
        public FileDescriptor FileVersion => SQLiteSchema.ReadVersion(this);

        /// <summary>True when the file exists and starts with the SQLite header.</summary>
        public static bool HasSqliteHeader(string fileName)
        {
            // A missing file or empty name returns false instead of throwing.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return false;
            }
            var header = new byte[SqliteHeader.Length];
            // FileShare.ReadWrite lets the check read a file that a connection already holds open.
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (stream.Read(header, 0, header.Length) != header.Length)
                {
                    return false;
                }
            }
            return header.SequenceEqual(SqliteHeader);
        }

        /// <summary>Opens the file; a missing file is created with every table and the defaults of a new tree.</summary>
        public void Open()
        {
            lock (_sync)
            {
                // Calling Open on an open storage does nothing.
                if (_connection != null)
                {
                    return;
                }
                // A zero-length file is treated as new and gets the full schema.
                bool create = !File.Exists(FileName) || new FileInfo(FileName).Length == 0;
                if (create && _readOnly)
                {
                    throw new DataIsNotAvailableException("The tree file does not exist: " + FileName);
                }
                // An existing file without the SQLite header is refused before a connection
                // touches it.
                if (!create && !HasSqliteHeader(FileName))
                {
                    throw new DataIsNotAvailableException("Not a tree file: " + FileName);
                }
                SQLiteFunctions.EnsureRegistered();
                var builder = new StringBuilder("Data Source=").Append(FileName).Append(";Version=3;");
                if (_readOnly)
                {
                    builder.Append("Read Only=True;");
                }
                var connection = new SqliteConnection(builder.ToString());
                try
                {
                    connection.Open();
                    // This is set before the schema is created because BeginTransaction and the
                    // schema statements go through Run, which needs the connection. The lock is
                    // re-entrant, so the nested calls do not block.
                    _connection = connection;
                    if (create)
                    {
                        // The whole schema is created inside one transaction.
                        using (IDQTransaction transaction = BeginTransaction(false, null))
                        {
                            SQLiteSchema.Create(this, _version);
                            transaction.Commit();
                        }
                    }
                    else if (ExecuteScalar("SELECT 1 FROM sqlite_master WHERE type = ? AND name = ?", "table", "Person") == null)
                    {
                        throw new DataIsNotAvailableException("Not a tree file: " + FileName);
                    }
                }
                catch (Exception e)
                {
                    // On any failure the connection is dropped and disposed, and a file this call
                    // created is deleted.
                    _connection = null;
                    connection.Dispose();
                    if (create)
                    {
                        File.Delete(FileName);
                    }
                    // This class's own exceptions pass through unchanged; any other exception is
                    // wrapped with the file name.
                    if (e is DataIsNotAvailableException)
                    {
                        throw;
                    }
                    throw new DataIsNotAvailableException("Cannot open " + FileName + ": " + e.Message, e);
                }
                // The provider manager is created only after success, so IDatabaseManager returns
                // null while the file is closed.
                _providers = new SQLiteProviderManager(this);
            }
        }

        public IDatabaseProviderManager IDatabaseManager()
        {
            lock (_sync)
            {
                return _providers;
            }
        }

        public void Close()
        {
            lock (_sync)
            {
                if (_connection == null)
                {
                    return;
                }
                // Rolls back innermost first. Each Rollback removes its own entry, which is what
                // ends the loop, and it runs while the connection is still open so noted rows can
                // reload.
                while (_transactions.Count > 0)
                {
                    _transactions[_transactions.Count - 1].Rollback();
                }
                _connection.Dispose();
                _connection = null;
                _providers = null;
            }
        }

        /// <summary>Writes go to the file at once; in WAL mode the log is copied into the file.</summary>
        public void SaveAllChanges()
        {
            lock (_sync)
            {
                if (IsWalMode())
                {
                    // A FULL checkpoint copies the write-ahead log into the main file. In other
                    // journal modes nothing is pending.
                    ExecuteNonQuery("PRAGMA wal_checkpoint(FULL)");
                }
            }
        }

        /// <summary>The sync data lives in the tree file, so the copy is a copy of the file.</summary>
        public void CopySyncDbTo(string filename)
        {
            CopyFileTo(filename, null);
        }

        public IVelbelioFileDatabase FullBackupTo(string fileName, Func<int, bool> progressCallBack)
        {
            // The callback cancelled the copy, which was already deleted, so there is no backup to
            // open.
            if (!CopyFileTo(fileName, progressCallBack))
            {
                return null;
            }
            // The backup is opened read-write with this storage's version; the caller owns it and
            // must close it.
            var backup = new SQLiteStorage(fileName, _version);
            backup.Open();
            return backup;
        }

        /// <summary>
        /// Drops what the tree no longer needs: deleted change-log entries with their commands,
        /// the undo snapshots, and rows that the metadata links make dependent on a record that no
        /// longer exists.
        /// </summary>
        public void CleanDatabase()
        {
            using (IDQTransaction transaction = BeginTransaction(false, null))
            {
                // Commands are deleted before their macros, because the sub-select finds them
                // through the macros' Deleted flag.
                ExecuteNonQuery("DELETE FROM ChangeCommand WHERE ChangeMacroCommandID IN (SELECT ID FROM ChangeMacroCommand WHERE Deleted <> 0)");
                ExecuteNonQuery("DELETE FROM ChangeMacroCommand WHERE Deleted <> 0");
                ExecuteNonQuery("DELETE FROM UndoData");
                // Only links marked LinkRemove.Remove delete their orphan rows; rows under other
                // links stay.
                foreach (LinkCheck link in LinkChecks(null).Where(l => l.Link.LinkRemove == LinkRemove.Remove))
                {
                    ExecuteNonQuery("DELETE FROM " + SQLiteSchema.Quote(link.LinkingTable.TableName) + " WHERE " + link.OrphanCondition, link.Parameters);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Starts a transaction; a call inside an open one joins it as a savepoint that commits
        /// with it. With checkForeignKeysBeforeCommit the commit first checks that no metadata link
        /// of table tableId (any table when null) points at a missing record.
        /// </summary>
        public IDQTransaction BeginTransaction(bool checkForeignKeysBeforeCommit, int? tableId)
        {
            lock (_sync)
            {
                // Every transaction gets a name, but the name is used only when the transaction is
                // a savepoint.
                var transaction = new SQLiteTransaction(this, "sp" + (++_savepointCounter).ToString(CultureInfo.InvariantCulture),
                    checkForeignKeysBeforeCommit, tableId);
                // The first transaction sends BEGIN and later ones send SAVEPOINT spN. For
                // example, an outer sp1 begins and an inner sp2 becomes SAVEPOINT sp2.
                ExecuteNonQuery(_transactions.Count == 0 ? "BEGIN" : "SAVEPOINT " + transaction.Name);
                // The transaction is pushed only after the statement succeeds, so a failed BEGIN
                // leaves the stack unchanged.
                _transactions.Add(transaction);
                return transaction;
            }
        }

        public IDisposable EnableWalMode()
        {
            lock (_sync)
            {
                // The current mode is read first so the returned object can restore it.
                string previous = Convert.ToString(ExecuteScalar("PRAGMA journal_mode"), CultureInfo.InvariantCulture);
                ExecuteScalar("PRAGMA journal_mode = WAL");
                return new WalMode(this, previous);
            }
        }

        public void StartLogging(ILogStream logStream, string extendedInfo)
        {
            lock (_sync)
            {
                // Passing null turns logging off without writing anything.
                _logStream = logStream;
                _logStream?.Write("-- logging started" + (string.IsNullOrEmpty(extendedInfo) ? string.Empty : ": " + extendedInfo));
            }
        }

        public void StopLogging(string extendedInfo)
        {
            lock (_sync)
            {
                _logStream?.Write("-- logging stopped" + (string.IsNullOrEmpty(extendedInfo) ? string.Empty : ": " + extendedInfo));
                _logStream = null;
            }
        }

        /// <summary>Rebuilds the file (VACUUM) and reports whether SQLite's integrity check passes, re-indexing once when it does not.</summary>
        public bool CompactAndRepair()
        {
            lock (_sync)
            {
                // SQLite cannot run VACUUM inside a transaction.
                if (_transactions.Count > 0)
                {
                    throw new InvalidOperationException("Cannot compact inside a transaction.");
                }
                // Checks first, and on failure runs REINDEX and checks again. VACUUM runs either
                // way, and the returned value is the last check before it.
                bool ok = IntegrityCheck();
                if (!ok)
                {
                    ExecuteNonQuery("REINDEX");
                    ok = IntegrityCheck();
                }
                ExecuteNonQuery("VACUUM");
                return ok;
            }
        }

        public bool IntegrityCheck()
        {
            // integrity_check returns the single row "ok" when it finds no problem; only the first
            // row is read here.
            return "ok".Equals(Convert.ToString(ExecuteScalar("PRAGMA integrity_check"), CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        #region Statement execution

        /// <summary>Raised after a statement changed rows of a table.</summary>
        internal event EventHandler Written;

        /// <summary>Runs a statement; returns the number of rows changed.</summary>
        internal int ExecuteNonQuery(string sql, params object[] parameters)
        {
            int changed = Run(sql, parameters, command => command.ExecuteNonQuery());
            OnWritten(sql, changed);
            return changed;
        }

        private void OnWritten(string sql, int changed)
        {
            if (changed > 0 && IsDataChange(sql))
            {
                Written?.Invoke(this, EventArgs.Empty);
            }
        }

        private static bool IsDataChange(string sql)
        {
            string start = sql.TrimStart();
            return start.StartsWith("INSERT", StringComparison.OrdinalIgnoreCase)
                || start.StartsWith("UPDATE", StringComparison.OrdinalIgnoreCase)
                || start.StartsWith("DELETE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Runs a query; returns the first column of the first row, null when there is none.</summary>
        internal object ExecuteScalar(string sql, params object[] parameters)
        {
            return Run(sql, parameters, command =>
            {
                object value = command.ExecuteScalar();
                // DBNull becomes null, so callers test only for null.
                return value is DBNull ? null : value;
            });
        }

        /// <summary>Runs a query; returns its rows with the raw stored values (DBNull as null).</summary>
        internal List<object[]> QueryRows(string sql, params object[] parameters)
        {
            return Run(sql, parameters, command =>
            {
                var rows = new List<object[]>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }

        /// <summary>Runs an INSERT; returns the row id it made.</summary>
        internal long Insert(string sql, params object[] parameters)
        {
            long rowId;
            int changed;
            // The lock covers both statements, so no other statement on this connection can run
            // between them and change last_insert_rowid.
            lock (_sync)
            {
                changed = Run(sql, parameters, command => command.ExecuteNonQuery());
                rowId = SQLiteValues.ToInt64(ExecuteScalar("SELECT last_insert_rowid()"));
            }
            // The event is raised after the lock is released.
            OnWritten(sql, changed);
            return rowId;
        }

        private T Run<T>(string sql, object[] parameters, Func<SqliteCommand, T> action)
        {
            lock (_sync)
            {
                if (_connection == null)
                {
                    throw new DataIsNotAvailableException("The tree file is not open: " + FileName);
                }
                using (SqliteCommand command = _connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (parameters != null)
                    {
                        foreach (object parameter in parameters)
                        {
                            // Parameters are unnamed and positional, so their number and order
                            // must match the '?' markers. Each value is converted by
                            // SQLiteValues.ToDb.
                            command.Parameters.Add(new SqliteParameter { Value = SQLiteValues.ToDb(parameter) });
                        }
                    }
                    // Logged before execution, so statements that fail appear in the log too.
                    Log(sql, parameters);
                    try
                    {
                        return action(command);
                    }
                    catch (SqliteException e)
                    {
                        // The message carries the SQL text for diagnosis.
                        throw new DataIsNotAvailableException(e.Message + " [" + sql + "]", e);
                    }
                    catch (FormatException e)
                    {
                        throw new DataIsNotAvailableException(e.Message + " [" + sql + "]", e);
                    }
                }
            }
        }

        private void Log(string sql, object[] parameters)
        {
            if (_logStream == null)
            {
                return;
            }
            var text = new StringBuilder(sql);
            if (parameters != null && parameters.Length > 0)
            {
                // Appends the values after " -- " in invariant culture, for example "UPDATE ... --
                // 5, NULL, abc".
                text.Append(" -- ").Append(string.Join(", ", parameters.Select(p => p == null || p is DBNull ? "NULL" : Convert.ToString(SQLiteValues.ToDb(p), CultureInfo.InvariantCulture))));
            }
            _logStream.Write(text.ToString());
        }

        #endregion

        #region Transactions

        /// <summary>Remembers a row object made or updated inside the open transaction; a rollback reads it back.</summary>
        internal void NoteWritten(SQLiteDataObject dataObject)
        {
            lock (_sync)
            {
                if (_transactions.Count > 0)
                {
                    // A weak reference keeps the transaction from holding objects alive. The
                    // object is noted on the innermost transaction only; outside a transaction
                    // nothing is noted.
                    _transactions[_transactions.Count - 1].Written.Add(new WeakReference<SQLiteDataObject>(dataObject));
                }
            }
        }

        internal void Commit(SQLiteTransaction transaction)
        {
            lock (_sync)
            {
                // Throws when the transaction has already ended or a transaction inside it is
                // still open.
                int level = CheckInnermost(transaction);
                if (transaction.CheckForeignKeys)
                {
                    // The link check runs before COMMIT; if it throws, the transaction stays open
                    // and on the stack.
                    CheckLinks(transaction.TableId);
                }
                // The outermost transaction commits. An inner one releases its savepoint, which
                // folds its changes into the parent, and they still depend on the parent
                // committing.
                ExecuteNonQuery(level == 0 ? "COMMIT" : "RELEASE " + transaction.Name);
                _transactions.RemoveAt(level);
                if (level > 0)
                {
                    // Moves the noted objects up, so a later rollback of the parent reloads them
                    // too.
                    _transactions[level - 1].Written.AddRange(transaction.Written);
                }
            }
        }

        internal void Rollback(SQLiteTransaction transaction)
        {
            lock (_sync)
            {
                int level = CheckInnermost(transaction);
                if (level == 0)
                {
                    ExecuteNonQuery("ROLLBACK");
                }
                else
                {
                    // ROLLBACK TO undoes the changes but leaves the savepoint open; RELEASE then
                    // removes it.
                    ExecuteNonQuery("ROLLBACK TO " + transaction.Name);
                    ExecuteNonQuery("RELEASE " + transaction.Name);
                }
                _transactions.RemoveAt(level);
                // Objects are reloaded after the undo so they show the restored data; objects
                // already collected are skipped.
                foreach (WeakReference<SQLiteDataObject> reference in transaction.Written)
                {
                    SQLiteDataObject dataObject;
                    if (reference.TryGetTarget(out dataObject))
                    {
                        dataObject.Reload();
                    }
                }
            }
        }

        private int CheckInnermost(SQLiteTransaction transaction)
        {
            int level = _transactions.IndexOf(transaction);
            if (level < 0)
            {
                throw new InvalidOperationException("The transaction has already ended.");
            }
            if (level != _transactions.Count - 1)
            {
                throw new InvalidOperationException("A transaction started inside this one is still open.");
            }
            return level;
        }

        /// <summary>Throws DataIsNotAvailableException when a metadata link of the table (any when null) points at a missing record.</summary>
        private void CheckLinks(int? tableId)
        {
            foreach (LinkCheck link in LinkChecks(tableId))
            {
                // Counts linking rows whose value names a record missing from the owner table.
                long orphans = SQLiteValues.ToInt64(ExecuteScalar(
                    "SELECT COUNT(*) FROM " + SQLiteSchema.Quote(link.LinkingTable.TableName) + " WHERE " + link.OrphanCondition, link.Parameters));
                if (orphans > 0)
                {
                    throw new DataIsNotAvailableException(string.Format(CultureInfo.InvariantCulture, "{0} row(s) of {1}.{2} point at a missing {3} record.",
                        orphans, link.LinkingTable.TableName, link.LinkingTable.Columns[link.Link.ColumnIndex].Name, link.Owner.TableName));
                }
            }
        }

        /// <summary>The metadata links to check: those of or into table tableId (all when null) whose owner has an ID column.</summary>
        private static IEnumerable<LinkCheck> LinkChecks(int? tableId)
        {
            foreach (IDbDataObjectMetaData owner in NextDbUtil.DataObjects)
            {
                // Owners with no links or no ID column are skipped, because the condition selects
                // from the owner's ID.
                if (owner == null || owner.Link == null || !SQLiteSchema.HasIdColumn(owner.Table))
                {
                    continue;
                }
                foreach (DbLink link in owner.Link)
                {
                    if (link == null)
                    {
                        continue;
                    }
                    DbTable linking = link.DataObject.Table;
                    // With a tableId, a link is kept only when the owner or the linking table has
                    // that LinkTableID.
                    if (tableId != null && owner.Table.LinkTableID != tableId && linking.LinkTableID != tableId)
                    {
                        continue;
                    }
                    yield return new LinkCheck(owner.Table, linking, link);
                }
            }
        }

        /// <summary>One metadata link and the WHERE condition that finds the linking rows whose record is missing.</summary>
        private sealed class LinkCheck
        {
            public LinkCheck(DbTable owner, DbTable linkingTable, DbLink link)
            {
                Owner = owner;
                LinkingTable = linkingTable;
                Link = link;
                string column = SQLiteSchema.Quote(linkingTable.Columns[link.ColumnIndex].Name);
                // Null, 0 and '' mean no link, so those rows are never orphans.
                var condition = new StringBuilder(column).Append(" IS NOT NULL AND ").Append(column).Append(" NOT IN (0, '')");
                var parameters = new List<object>();
                // When the column is named LinkID and another column follows it, only rows whose
                // next column equals the owner's LinkTableID are checked.
                if (linkingTable.Columns[link.ColumnIndex].Name.Equals("LinkID") && link.ColumnIndex + 1 < linkingTable.Columns.Length)
                {
                    condition.Append(" AND ").Append(SQLiteSchema.Quote(linkingTable.Columns[link.ColumnIndex + 1].Name)).Append(" = ?");
                    parameters.Add(owner.LinkTableID);
                }
                // A row is an orphan when its value is not among the owner's IDs. For example, a
                // column c into owner P gives: c IS NOT NULL AND c NOT IN (0, '') AND c NOT IN
                // (SELECT ID FROM P), with names quoted.
                condition.Append(" AND ").Append(column).Append(" NOT IN (SELECT ID FROM ").Append(SQLiteSchema.Quote(owner.TableName)).Append(")");
                OrphanCondition = condition.ToString();
                Parameters = parameters.ToArray();
            }

            public DbTable Owner { get; }

            public DbTable LinkingTable { get; }

            public DbLink Link { get; }

            public string OrphanCondition { get; }

            public object[] Parameters { get; }
        }

        #endregion

        private bool IsWalMode()
        {
            return "wal".Equals(Convert.ToString(ExecuteScalar("PRAGMA journal_mode"), CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Copies the file under the lock, outside any transaction; false when the callback cancelled (the partial copy is deleted).</summary>
        private bool CopyFileTo(string fileName, Func<int, bool> progressCallBack)
        {
            lock (_sync)
            {
                if (_transactions.Count > 0)
                {
                    throw new InvalidOperationException("Cannot copy the tree file inside a transaction.");
                }
                if (IsWalMode())
                {
                    // A TRUNCATE checkpoint writes the log into the main file and empties it, so
                    // copying the main file alone carries every committed change.
                    ExecuteNonQuery("PRAGMA wal_checkpoint(TRUNCATE)");
                }
                // The callback returns true to cancel; it is first called with 0 before any byte
                // is copied.
                if (progressCallBack != null && progressCallBack(0))
                {
                    return false;
                }
                bool cancelled = false;
                using (var source = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var target = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[81920];
                    long copied = 0;
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        copied += read;
                        // The share copied so far; for example, 40960 of 163840 bytes gives 25.
                        int percent = source.Length == 0 ? 100 : (int)(copied * 100 / source.Length);
                        if (progressCallBack != null && progressCallBack(percent))
                        {
                            cancelled = true;
                            break;
                        }
                    }
                }
                if (cancelled)
                {
                    // The partial copy is deleted after both streams are closed.
                    File.Delete(fileName);
                }
                return !cancelled;
            }
        }

        /// <summary>Write-ahead-log mode until disposed; then the previous journal mode again.</summary>
        private sealed class WalMode : IDisposable
        {
            private readonly SQLiteStorage _storage;
            private readonly string _previous;
            private bool _disposed;

            public WalMode(SQLiteStorage storage, string previous)
            {
                _storage = storage;
                // An empty previous mode restores as "delete".
                _previous = string.IsNullOrEmpty(previous) ? "delete" : previous;
            }

            public void Dispose()
            {
                // Does nothing after the first call or when the storage is closed.
                if (_disposed || !_storage.IsOpen)
                {
                    return;
                }
                _disposed = true;
                // The saved mode is spliced into the SQL only when it is all letters; otherwise
                // "delete" is used. For example, "truncate" is restored as is.
                _storage.ExecuteScalar("PRAGMA journal_mode = " + (_previous.All(char.IsLetter) ? _previous : "delete"));
            }
        }
    }
}
