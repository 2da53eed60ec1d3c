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
    /// <summary>Notes of records (the Note table).</summary>
    public class SQLiteNoteProvider : SQLiteDataObjectProvider, INoteProvider
    {
        public SQLiteNoteProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Note).Table)
        {
        }

        #region Pending

        public IDataObject GetFirstNoteWithCategory(int linkId, int linkTableId, string category, bool alsoTakeIntoAccountEmptyCategory)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, string>> GetNoteInfoForSpellCheck()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
