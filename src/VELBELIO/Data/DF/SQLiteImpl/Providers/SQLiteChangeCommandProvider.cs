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

        #region Pending

        public IDataObject CreateAndReturnObjectWithData(int tableId, int objectId, Dictionary<string, object> data, bool immediate)
        {
            throw new NotImplementedException();
        }

        public IList<IDataObject> GetCommandsForMacroCommand(long macroCommandId)
        {
            throw new NotImplementedException();
        }

        public bool MacroCommandHasDetailedCommands(long macroCommandId)
        {
            throw new NotImplementedException();
        }

        public bool MacroCommandHasAtLeastTwoDetailedCommands(long macroCommandId)
        {
            throw new NotImplementedException();
        }

        public bool MacroCommandHasDetailedCommands(long macroCommandId, out long? singleMicroCommandId)
        {
            throw new NotImplementedException();
        }

        public IList<long> GetDetailedCommandIdentifiersByMacroCommandId(long macroCommandId, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public CommandInfo GetDetailedCommandInfo(long microCommandId)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
