/*
 * Declares history-list storage over IDbDataManager, where entries are created from an object ID,
 * description, timestamp and integer type, and can be cleared or listed.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbHistoryListManager : IDbDataManager
    {
        IHistoryListProvider HistoryListProvider { get; }
        void ClearHistory();

        void CreateHistory(int objectId, string description, System.DateTime dt, int type);

        IList<IDbHistoryList> GetAll();
    }
}
