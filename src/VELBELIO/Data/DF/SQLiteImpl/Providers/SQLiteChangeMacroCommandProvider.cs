using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Entries of the change log (the ChangeMacroCommand table).</summary>
    public class SQLiteChangeMacroCommandProvider : SQLiteDataObjectProvider, IChangeMacroCommandProvider
    {
        public SQLiteChangeMacroCommandProvider(SQLiteStorage storage)
            : base(storage, SQLiteSchema.ChangeMacroCommand)
        {
        }

        /// <summary>
        /// Removes up to <paramref name="count"/> deleted entries that have no commands left (all
        /// when not positive), oldest first, reporting the share done; true when some were removed.
        /// </summary>
        public bool DeleteEmpty(int count = -1, IProgress<double> progressCallback = null, CancellationToken ct = default(CancellationToken))
        {
            string sql = "SELECT ID FROM ChangeMacroCommand WHERE Deleted <> 0 AND NOT EXISTS " +
                "(SELECT 1 FROM ChangeCommand WHERE ChangeCommand.ChangeMacroCommandID = ChangeMacroCommand.ID) ORDER BY ID";
            IList<long> ids = count > 0 ? QueryIds(sql + " LIMIT ?", count) : QueryIds(sql);
            for (int i = 0; i < ids.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                Execute("DELETE FROM ChangeMacroCommand WHERE ID = ?", ids[i]);
                progressCallback?.Report((i + 1) / (double)ids.Count);
            }
            return ids.Count > 0;
        }

        /// <summary>Stores a row (an ID in the data is ignored) and returns its id.</summary>
        public long CreateObjectWithData(IDictionary<string, object> data)
        {
            var row = new Dictionary<string, object>(data ?? new Dictionary<string, object>());
            row.Remove("ID");
            return CreateAndReturnObjectWithData(row).ID;
        }

        /// <summary>Sets IsHidden of the entry; false when there is no such entry.</summary>
        public bool SetIsHidden(int id, bool isHidden)
        {
            return Execute("UPDATE ChangeMacroCommand SET IsHidden = ? WHERE ID = ?", isHidden, id) > 0;
        }

        /// <summary>Marks deleted the oldest entries that are not yet deleted, keeping the newest <paramref name="keepCount"/>.</summary>
        public void SetDeletedMultipleFromFirst(long keepCount)
        {
            Execute("UPDATE ChangeMacroCommand SET Deleted = ? WHERE (Deleted IS NULL OR Deleted = 0) AND ID NOT IN " +
                "(SELECT ID FROM ChangeMacroCommand WHERE Deleted IS NULL OR Deleted = 0 ORDER BY ID DESC LIMIT ?)", true, Math.Max(0, keepCount));
        }
    }
}
