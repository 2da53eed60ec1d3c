using Mono.Data.Sqlite;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// SQLite's own check of a tree file: the quick check, or the full integrity check when extended.
    /// </summary>
    public class SQLiteAnalyzer : IDbAnalyzer
    {
        private readonly bool _extended;

        public SQLiteAnalyzer(bool extended)
        {
            _extended = extended;
        }

        public bool Analyze(string filename)
        {
            if (!SQLiteStorage.HasSqliteHeader(filename))
            {
                return false;
            }
            using (var connection = new SqliteConnection("Data Source=" + filename + ";Read Only=True"))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = _extended ? "PRAGMA integrity_check" : "PRAGMA quick_check";
                try
                {
                    return "ok".Equals(command.ExecuteScalar() as string);
                }
                catch (SqliteException)
                {
                    // SQLite reports a damaged file as an error rather than as check rows.
                    return false;
                }
            }
        }
    }
}
