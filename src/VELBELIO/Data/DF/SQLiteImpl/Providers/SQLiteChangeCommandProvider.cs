using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Recorded changes of the change log (the ChangeCommand table).</summary>
    public class SQLiteChangeCommandProvider : SQLiteDataObjectProvider, IChangeCommandProvider, IDetailedMicroCommandInfoProvider
    {
        public SQLiteChangeCommandProvider(SQLiteStorage storage)
            : base(storage, SQLiteSchema.ChangeCommand)
        {
        }

        /// <summary>
        /// Removes up to <paramref name="count"/> commands of deleted macro commands (all when not
        /// positive), oldest first; true when some were removed.
        /// </summary>
        public bool RemoveDeleted(int count = -1, CancellationToken ct = default(CancellationToken))
        {
            string sql = "SELECT ID FROM ChangeCommand WHERE ChangeMacroCommandID IN (SELECT ID FROM ChangeMacroCommand WHERE Deleted <> 0) ORDER BY ID";
            IList<long> ids = count > 0 ? QueryIds(sql + " LIMIT ?", count) : QueryIds(sql);
            foreach (long id in ids)
            {
                ct.ThrowIfCancellationRequested();
                Execute("DELETE FROM ChangeCommand WHERE ID = ?", id);
            }
            return ids.Count > 0;
        }

        /// <summary>
        /// Stores a command row about object <paramref name="objectId"/> of table <paramref name="tableId"/>.
        /// Writes reach the file at once, so <paramref name="immediate"/> changes nothing.
        /// </summary>
        public IDataObject CreateAndReturnObjectWithData(int tableId, int objectId, Dictionary<string, object> data, bool immediate)
        {
            var row = new Dictionary<string, object>(data ?? new Dictionary<string, object>());
            row["TableID"] = tableId;
            row["ObjectID"] = (long)objectId;
            return CreateAndReturnObjectWithData(row);
        }

        /// <summary>The commands of the macro command in the order they were recorded.</summary>
        public IList<IDataObject> GetCommandsForMacroCommand(long macroCommandId)
        {
            return QueryObjects("ChangeMacroCommandID = ? ORDER BY OrderNumber, ID", macroCommandId);
        }

        /// <summary>Detailed commands are the commands of the macro command that carry a title.</summary>
        public bool MacroCommandHasDetailedCommands(long macroCommandId)
        {
            return CountDetailed(macroCommandId, 1) > 0;
        }

        public bool MacroCommandHasAtLeastTwoDetailedCommands(long macroCommandId)
        {
            return CountDetailed(macroCommandId, 2) > 1;
        }

        /// <summary>True when there are detailed commands; the id is given only when there is exactly one.</summary>
        public bool MacroCommandHasDetailedCommands(long macroCommandId, out long? singleMicroCommandId)
        {
            IList<long> ids = QueryIds("SELECT ID FROM ChangeCommand WHERE " + DetailedFilter + " ORDER BY OrderNumber, ID LIMIT 2", macroCommandId);
            singleMicroCommandId = ids.Count == 1 ? ids[0] : (long?)null;
            return ids.Count > 0;
        }

        public IList<long> GetDetailedCommandIdentifiersByMacroCommandId(long macroCommandId, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            return QueryIds("SELECT ID FROM ChangeCommand WHERE " + DetailedFilter + " ORDER BY OrderNumber, ID", macroCommandId);
        }

        /// <summary>Title and description of the command row; null when there is no such row.</summary>
        public CommandInfo GetDetailedCommandInfo(long microCommandId)
        {
            List<object[]> rows = QueryRows("SELECT Title, Description FROM ChangeCommand WHERE ID = ?", microCommandId);
            return rows.Count == 0 ? null : new CommandInfo(rows[0][0] as string, rows[0][1] as string);
        }

        private const string DetailedFilter = "ChangeMacroCommandID = ? AND Title IS NOT NULL AND Title <> ''";

        private long CountDetailed(long macroCommandId, int limit)
        {
            return SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM (SELECT 1 FROM ChangeCommand WHERE " + DetailedFilter + " LIMIT ?)", macroCommandId, limit));
        }
    }
}
