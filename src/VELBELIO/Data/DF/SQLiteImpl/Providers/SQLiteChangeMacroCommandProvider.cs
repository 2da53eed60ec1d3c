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

        #region Pending

        public long CreateObjectWithData(IDictionary<string, object> data)
        {
            throw new NotImplementedException();
        }

        public bool SetIsHidden(int id, bool isHidden)
        {
            throw new NotImplementedException();
        }

        public void SetDeletedMultipleFromFirst(long keepCount)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
