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
    /// <summary>Sticky notes of people (the StickyNote table).</summary>
    public class SQLiteStickyNoteProvider : SQLiteDataObjectProvider, IStickyNoteProvider
    {
        public SQLiteStickyNoteProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.StickyNote).Table)
        {
        }

        #region Pending

        public IList<long> GetStickyNotePersonIDs(bool includeArchived, bool includeUnassigned)
        {
            throw new NotImplementedException();
        }

        public IList<string> GetAllCreatorEmails()
        {
            throw new NotImplementedException();
        }

        public DateTime? GetLastSNCreationDate(string creatorEmail)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
