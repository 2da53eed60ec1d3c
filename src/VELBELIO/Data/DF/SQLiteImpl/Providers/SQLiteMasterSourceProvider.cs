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
    /// <summary>Master sources (the MasterSource table).</summary>
    public class SQLiteMasterSourceProvider : SQLiteDataObjectProvider, IMasterSourceProvider
    {
        public SQLiteMasterSourceProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.MasterSource).Table)
        {
        }

        #region Pending

        public long GetCount(bool useMainDb)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetAllIDs()
        {
            throw new NotImplementedException();
        }

        public IList<long> GetAssociatedSourceObjectIDsWhichContainsMedia(int mediaFileId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, string>> GetMasterSourceInfoForSpellCheck()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
