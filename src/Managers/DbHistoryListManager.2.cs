/*
 * Manages history list records through DbDataManager by supplying the provider, the metadata and
 * the wrapper factory. Each CreateHistory call inserts one entry, and clearing is handed to the
 * provider as a whole.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbHistoryListManager : DbDataManager, IDbHistoryListManager
    {
        private IHistoryListProvider _historyListProvider;

        public DbHistoryListManager(IVelbelioDatabaseNext nextDB, IHistoryListProvider historyListProvider)
            : base(nextDB)
        {
            _historyListProvider = historyListProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return HistoryListProvider; }
        }

        public IHistoryListProvider HistoryListProvider
        {
            get { return _historyListProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return VELBELIO.Data.NextDB.NextDbUtil.HistoryList; }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return new VELBELIO.Data.NextDB.Objects.NextDbHistoryList(ido, this);
        }

        public void ClearHistory()
        {
            // Clearing runs through the provider in one call rather than through the base class's
            // per-object removal.
            _historyListProvider.ClearHistory();
        }

        public void CreateHistory(int objectId, string description, DateTime dt, int type)
        {
            // Values are positional: a leading 0, then the object ID, description, event time and
            // type, then the current UTC time and an empty string; the inserted object is not
            // returned.
            CreateAndInsertDataObject<IDbHistoryList>(0, objectId, description, dt, type, DateTimeProvider.Instance.CurrentUTC, string.Empty);
        }

        public IList<IDbHistoryList> GetAll()
        {
            return this.GetAll<IDbHistoryList>();
        }
    }
}
