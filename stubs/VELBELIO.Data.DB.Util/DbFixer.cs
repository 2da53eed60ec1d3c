// Stand-in for the maker's helper assembly VELBELIO.Data.DB.Util.dll, whose DbFixer NextDbUtil calls by
// reflection (CheckIntegrity, FixFile). Tree files are plain SQLite here: the password argument is not used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace VELBELIO.Data.DB.Util
{
    /// <summary>
    /// Checks a tree file with SQLite's integrity check and rebuilds a damaged one into a new file.
    /// </summary>
    public class DbFixer
    {
        /// <summary>
        /// True when PRAGMA integrity_check answers "ok"; a file SQLite finds corrupt or not a database gives false.
        /// </summary>
        public bool CheckIntegrity(string filePath, string filePassword)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("No such file", filePath);
            }
            try
            {
                using (SqliteConnection connection = Open(filePath))
                using (SqliteCommand command = new SqliteCommand("PRAGMA integrity_check", connection))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    return reader.Read() && "ok".Equals(reader.GetValue(0) as string) && !reader.Read();
                }
            }
            catch (SqliteException e) when (IsDamage(e))
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the schema and every readable row into a new file, then puts it in place of the old one.
        /// Gives whether the rebuilt file passes the integrity check.
        /// </summary>
        public bool FixFile(string filePath, string filePassword, int? fileVersion)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("No such file", filePath);
            }
            string rebuilt = filePath + ".rebuild";
            File.Delete(rebuilt);
            try
            {
                using (SqliteConnection source = Open(filePath))
                using (SqliteConnection target = Open(rebuilt))
                {
                    Rebuild(source, target);
                }
                File.Copy(rebuilt, filePath, true);
            }
            catch (SqliteException e) when (IsDamage(e))
            {
                // The schema itself can't be read: nothing to rebuild from.
                return false;
            }
            finally
            {
                File.Delete(rebuilt);
            }
            return CheckIntegrity(filePath, filePassword);
        }

        private static SqliteConnection Open(string filePath)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + filePath);
            connection.Open();
            return connection;
        }

        private static bool IsDamage(SqliteException e)
        {
            return e.ErrorCode == SQLiteErrorCode.Corrupt || e.ErrorCode == SQLiteErrorCode.NotADatabase;
        }

        private static void Rebuild(SqliteConnection source, SqliteConnection target)
        {
            // type, name, sql of every schema object, in creation order.
            List<string[]> schema = new List<string[]>();
            using (SqliteCommand command = new SqliteCommand("SELECT type, name, sql FROM sqlite_master WHERE sql IS NOT NULL ORDER BY rowid", source))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    schema.Add(new[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) });
                }
            }
            List<string> tables = schema.Where(s => s[0] == "table" && !s[1].StartsWith("sqlite_")).Select(s => s[1]).ToList();

            using (SqliteTransaction transaction = target.BeginTransaction())
            {
                // Tables and indexes first (unique indexes drop duplicate rows), rows next, triggers and views
                // last so that no trigger fires while copying.
                foreach (string[] item in schema.Where(s => !s[1].StartsWith("sqlite_") && (s[0] == "table" || s[0] == "index")))
                {
                    Execute(target, item[2]);
                }
                foreach (string table in tables)
                {
                    CopyRows(source, target, table);
                }
                if (schema.Any(s => s[1] == "sqlite_sequence"))
                {
                    CopyRows(source, target, "sqlite_sequence");
                }
                foreach (string[] item in schema.Where(s => s[0] == "trigger" || s[0] == "view"))
                {
                    Execute(target, item[2]);
                }
                transaction.Commit();
            }
            foreach (string pragma in new[] { "user_version", "application_id" })
            {
                using (SqliteCommand command = new SqliteCommand("PRAGMA " + pragma, source))
                {
                    Execute(target, "PRAGMA " + pragma + " = " + Convert.ToInt64(command.ExecuteScalar()));
                }
            }
        }

        /// <summary>
        /// Copies the rows of one table in row-id order; when a damaged page stops the reading, the rows after it
        /// are read backwards from the end, so only the damaged pages' rows are lost.
        /// </summary>
        private static void CopyRows(SqliteConnection source, SqliteConnection target, string table)
        {
            string quoted = "\"" + table.Replace("\"", "\"\"") + "\"";
            if (table == "sqlite_sequence")
            {
                Execute(target, "DELETE FROM sqlite_sequence");
            }
            long last = long.MinValue;
            if (!CopyRows(source, target, "SELECT rowid, * FROM " + quoted + " WHERE rowid >= ? ORDER BY rowid", quoted, ref last))
            {
                long first = last;
                CopyRows(source, target, "SELECT rowid, * FROM " + quoted + " WHERE rowid > ? ORDER BY rowid DESC", quoted, ref first);
            }
        }

        /// <summary>
        /// Inserts the rows the query gives (row id first, bounded by rowId) until a damaged page; false when one
        /// stopped it. rowId ends as the last row id read.
        /// </summary>
        private static bool CopyRows(SqliteConnection source, SqliteConnection target, string query, string quoted, ref long rowId)
        {
            try
            {
                using (SqliteCommand select = new SqliteCommand(query, source) { Parameters = { new SqliteParameter { Value = rowId } } })
                using (SqliteDataReader reader = select.ExecuteReader())
                using (SqliteCommand insert = new SqliteCommand("INSERT OR IGNORE INTO " + quoted + " VALUES (" + string.Join(", ", Enumerable.Repeat("?", reader.FieldCount - 1)) + ")", target))
                {
                    for (int i = 1; i < reader.FieldCount; i++)
                    {
                        insert.Parameters.Add(new SqliteParameter());
                    }
                    while (reader.Read())
                    {
                        rowId = reader.GetInt64(0);
                        for (int i = 1; i < reader.FieldCount; i++)
                        {
                            insert.Parameters[i - 1].Value = reader.GetValue(i);
                        }
                        insert.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (SqliteException e) when (IsDamage(e))
            {
                return false;
            }
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
