using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Sync;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// The sync view of one table: the rows created between two sync versions. No column keeps
    /// the version a row was created in, so it is read from the dates the rows have: every save
    /// stamps UpdateDate together with the current SyncVersion, which makes the latest UpdateDate
    /// among rows still stamped with a version up to begin a moment when version begin was current;
    /// when the stored SyncVersion setting is begin + 1, its UpdateDate is the moment that version
    /// began. A row of the window (begin, end] counts as created there when its CreateDate is
    /// after both moments.
    /// </summary>
    public class SQLiteSyncObjectProvider : ISyncObjectProvider
    {
        public SQLiteSyncObjectProvider(SQLiteStorage storage, DbTable table)
        {
            Storage = storage;
            Table = table;
        }

        /// <summary>The file the table is in.</summary>
        public SQLiteStorage Storage { get; }

        /// <summary>The table whose rows are reported.</summary>
        public DbTable Table { get; }

        public IEnumerable<long> GetCreatedObjectsIdBetweenSyncVersions(long begin, long end)
        {
            object lastOfBegin = LastSaveUpTo(begin);
            object started = Storage.ExecuteScalar("SELECT UpdateDate FROM Setting WHERE Name = ? AND StringValue = ? ORDER BY ID LIMIT 1",
                "SyncVersion", (begin + 1).ToString(CultureInfo.InvariantCulture));
            return Storage.QueryRows("SELECT ID FROM " + SQLiteSchema.Quote(Table.TableName) +
                    " WHERE SyncVersion > ? AND SyncVersion <= ? AND (? IS NULL OR CreateDate > ?) AND (? IS NULL OR CreateDate >= ?) ORDER BY ID",
                    begin, end, lastOfBegin, lastOfBegin, started, started)
                .Select(row => SQLiteValues.ToInt64(row[0])).ToList();
        }

        /// <summary>The latest UpdateDate (stored text) of the rows of any table stamped with a sync version up to version; null when none.</summary>
        private object LastSaveUpTo(long version)
        {
            List<DbTable> tables = SQLiteSchema.Tables
                .Where(t => t.Columns.Any(c => c.Name == "SyncVersion") && t.Columns.Any(c => c.Name == "UpdateDate"))
                .ToList();
            string sql = "SELECT MAX(Latest) FROM (" + string.Join(" UNION ALL ",
                tables.Select(t => "SELECT MAX(UpdateDate) AS Latest FROM " + SQLiteSchema.Quote(t.TableName) + " WHERE SyncVersion <= ?")) + ")";
            return Storage.ExecuteScalar(sql, tables.Select(t => (object)version).ToArray());
        }
    }
}
