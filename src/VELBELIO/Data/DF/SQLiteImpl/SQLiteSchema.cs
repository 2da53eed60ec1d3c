using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// The tables of a tree file: every metadata table (NextDbUtil.DataObjects and the person
    /// groups), the tables whose providers the managers use without metadata (change log, undo
    /// snapshots, search-service hints), their DDL, and the rows a new tree starts with.
    /// Every index is a plain one: the metadata marks UpdateDate and name columns Unique, which
    /// real data does not satisfy, so the only key is "ID INTEGER PRIMARY KEY AUTOINCREMENT" (the row id).
    /// </summary>
    public static class SQLiteSchema
    {
        /// <summary>Root change-log entries (DbChangeLogManager's macro command fields).</summary>
        public static readonly DbTable ChangeMacroCommand = new DbTable("ChangeMacroCommand", "ChangeMacroCommands", new[]
        {
            new DbColumn("ID", ColumnType.Int64) { AllowDBNull = false },
            new DbColumn("Title", ColumnType.String),
            new DbColumn("Description", ColumnType.String),
            new DbColumn("Date", ColumnType.DateTime),
            new DbColumn("IsHidden", ColumnType.Boolean),
            new DbColumn("Owner", ColumnType.Int32),
            new DbColumn("OwnerId", ColumnType.Int32),
            new DbColumn("Type", ColumnType.Int32),
            new DbColumn("Deleted", ColumnType.Boolean, 0, IndexType.Index)
        });

        /// <summary>One recorded change of a macro command (VelbelioHistoryCommand.ToValues and the changed object).</summary>
        public static readonly DbTable ChangeCommand = new DbTable("ChangeCommand", "ChangeCommands", new[]
        {
            new DbColumn("ID", ColumnType.Int64) { AllowDBNull = false },
            new DbColumn("ChangeMacroCommandID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("NewValues", ColumnType.Text),
            new DbColumn("OldValues", ColumnType.Text),
            new DbColumn("TableID", ColumnType.Int32),
            new DbColumn("OrderNumber", ColumnType.Int32),
            new DbColumn("Title", ColumnType.String),
            new DbColumn("Description", ColumnType.String),
            new DbColumn("ObjectID", ColumnType.Int64)
        });

        /// <summary>Values of deleted records kept for undo (IUndoProvider), by table id and object id.</summary>
        public static readonly DbTable UndoData = new DbTable("UndoData", "UndoData", new[]
        {
            new DbColumn("ID", ColumnType.Int64) { AllowDBNull = false },
            new DbColumn("ObjectManagerID", ColumnType.Int64),
            new DbColumn("ObjectID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("Data", ColumnType.Text)
        });

        /// <summary>Matches of the search services for people (ISearcheServiceHint), one row per service, person and match.</summary>
        public static readonly DbTable SearchServiceHint = new DbTable("SearchServiceHint", "SearchServiceHints", new[]
        {
            new DbColumn("ID", ColumnType.Int64) { AllowDBNull = false },
            new DbColumn("Service", ColumnType.Int32),
            new DbColumn("PersonID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("MatchID", ColumnType.String),
            new DbColumn("Status", ColumnType.Int32)
        });

        /// <summary>Members of the dynamic filters and person groups: person and colour index (FF=1 ... MM=4, else 0) per filter.</summary>
        public static readonly DbTable DynamicFilterPersons = new DbTable("DynamicFilterPersons", "DynamicFilterPersons", new[]
        {
            new DbColumn("ID", ColumnType.Int64) { AllowDBNull = false },
            new DbColumn("FilterID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("PersonID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("ColorIndex", ColumnType.Int64)
        });

        /// <summary>Person lists of dynamic filter items (IncludeID 1); temporary lists have a negative FilterItemID.</summary>
        public static readonly DbTable DynamicFilterItemList = new DbTable("DynamicFilterItemList", "DynamicFilterItemLists", new[]
        {
            new DbColumn("ID", ColumnType.Int64) { AllowDBNull = false },
            new DbColumn("FilterItemID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("PersonID", ColumnType.Int64)
        });

        /// <summary>
        /// Members of the person groups (IPersonGroupProvider): person and four-colour quarter
        /// (GroupType, 0 otherwise) per group; a row without PersonID marks its group deleted. Rows
        /// with a DeletionID were deleted under that id and come back with RestoreAllGroups.
        /// </summary>
        public static readonly DbTable PersonGroupMember = new DbTable("PersonGroupMember", "PersonGroupMembers", new[]
        {
            new DbColumn("ID", ColumnType.Int64) { AllowDBNull = false },
            new DbColumn("GroupID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("PersonID", ColumnType.Int64, 0, IndexType.Index),
            new DbColumn("GroupType", ColumnType.Int32),
            new DbColumn("DeletionID", ColumnType.String)
        });

        /// <summary>Every table of a tree file.</summary>
        public static IEnumerable<DbTable> Tables
        {
            get
            {
                foreach (IDbDataObjectMetaData metaData in NextDbUtil.DataObjects)
                {
                    if (metaData != null)
                    {
                        yield return metaData.Table;
                    }
                }
                yield return ((IDbDataObjectMetaData)NextDbUtil.PersonGroup).Table;
                yield return PersonGroupMember;
                yield return ChangeMacroCommand;
                yield return ChangeCommand;
                yield return UndoData;
                yield return SearchServiceHint;
                yield return DynamicFilterPersons;
                yield return DynamicFilterItemList;
            }
        }

        /// <summary>Whether the table's first column "ID" is its row id.</summary>
        public static bool HasIdColumn(DbTable table)
        {
            return table.Columns.Length > 0 && string.Equals(table.Columns[0].Name, "ID", StringComparison.OrdinalIgnoreCase);
        }

        public static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        public static string CreateTableSql(DbTable table)
        {
            var sql = new StringBuilder("CREATE TABLE ").Append(Quote(table.TableName)).Append(" (");
            for (int i = 0; i < table.Columns.Length; i++)
            {
                DbColumn column = table.Columns[i];
                if (i > 0)
                {
                    sql.Append(", ");
                }
                sql.Append(Quote(column.Name));
                if (i == 0 && HasIdColumn(table))
                {
                    sql.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
                    continue;
                }
                sql.Append(' ').Append(SQLiteValues.SqlType(column.Type));
                if (!column.AllowDBNull)
                {
                    sql.Append(" NOT NULL DEFAULT ").Append(DefaultLiteral(column.Type));
                }
            }
            return sql.Append(")").ToString();
        }

        public static IEnumerable<string> CreateIndexSql(DbTable table)
        {
            bool hasId = HasIdColumn(table);
            for (int i = hasId ? 1 : 0; i < table.Columns.Length; i++)
            {
                if (table.Columns[i].IndexType != IndexType.None)
                {
                    string name = "IX_" + table.TableName + "_" + table.Columns[i].Name;
                    yield return "CREATE INDEX " + Quote(name) + " ON " + Quote(table.TableName) + " (" + Quote(table.Columns[i].Name) + ")";
                }
            }
        }

        /// <summary>Creates every table and index and the rows a new tree starts with.</summary>
        internal static void Create(SQLiteStorage storage, FileDescriptor version)
        {
            foreach (DbTable table in Tables)
            {
                storage.ExecuteNonQuery(CreateTableSql(table));
                foreach (string index in CreateIndexSql(table))
                {
                    storage.ExecuteNonQuery(index);
                }
            }
            WriteVersion(storage, version);
            SeedDefaults(storage);
        }

        /// <summary>The file format version is kept in the file header's user_version: version in the high 16 bits, revision in the low ones.</summary>
        internal static void WriteVersion(SQLiteStorage storage, FileDescriptor version)
        {
            int value = (version.FileVersion << 16) | (version.FileRevision & 0xFFFF);
            storage.ExecuteNonQuery("PRAGMA user_version = " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        internal static FileDescriptor ReadVersion(SQLiteStorage storage)
        {
            long value = SQLiteValues.ToInt64(storage.ExecuteScalar("PRAGMA user_version"));
            return new FileDescriptor((int)(value >> 16), (int)(value & 0xFFFF));
        }

        /// <summary>
        /// The built-in fact types the code names (FactTypeData's constants, Identity and the
        /// undefined relationship), labelled by FactTypeData.GetDefault, and the stored sync
        /// version: a tree starts at sync version 1, so every record it stamps falls in the window
        /// (0, current] that the sync queries read.
        /// </summary>
        private static void SeedDefaults(SQLiteStorage storage)
        {
            DateTime now = DateTime.UtcNow;
            int[] builtIn =
            {
                FactTypeData.Name, FactTypeData.Birth, FactTypeData.Death, FactTypeData.Marriage, FactTypeData.Divorce,
                FactTypeData.Sex, (int)FactTypeID.Identity, (int)FactTypeID.REL_UNDEFINEDRELATIONSHIP
            };
            foreach (int id in builtIn)
            {
                FactTypeData data = FactTypeData.GetDefault((FactTypeID)id);
                storage.ExecuteNonQuery(
                    "INSERT INTO FactType (ID, Name, ShortName, Abbreviation, FactCategory, FactClass, Tag, SentenceFormat, CreateDate, UpdateDate, SyncVersion, UID) " +
                    "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    id, data.Label, data.Label, string.Empty, 0, (int)data.Info, string.Empty, null, now, now, 1, string.Empty);
            }
            storage.ExecuteNonQuery(
                "INSERT INTO Setting (ID, Name, StringValue, CreateDate, UpdateDate, UID) VALUES (?, ?, ?, ?, ?, ?)", 1, "SyncVersion", "1", now, now, string.Empty);
        }

        private static string DefaultLiteral(ColumnType type)
        {
            switch (SQLiteValues.SqlType(type))
            {
                case "INTEGER":
                case "REAL":
                    return "0";
                case "BLOB":
                    return "X''";
            }
            return type == ColumnType.DateTime ? "(strftime('%Y-%m-%d %H:%M:%f', 'now'))" : "''";
        }
    }
}
