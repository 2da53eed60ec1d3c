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
    /// <summary>Research tasks (the Task table).</summary>
    public class SQLiteTaskProvider : SQLiteDataObjectProvider, ITaskProvider
    {
        public SQLiteTaskProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Task).Table)
        {
        }

        #region Pending

        public IEnumerable<long> GetTaskIdsByTagId(int tagId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, string>> GetTaskInfoForSpellCheck()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
