using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbStickyNoteManager : IDbDataManager
    {
        /// <summary>
        /// Create a new sticky note, call RecalculateUnreadCounts or DataObjectProvider.RecalculateUnreadNotesForPerson at the end
        /// </summary>
        IDbStickyNote CreateStickyNote(long personID, string noteID, string text, string creatorEmail, string creatorAlias,
            string AuthorID, long? AuthorPersonID, DateTime createDate, DateTime updateDate);
        IList<IDbStickyNote> GetNotesForPerson(long personId);
        // get count of not read and not deleted notes 
        int GetNotesCountForPerson(long personId);
        // get count of unread notes
        int GetUnreadNotesCount(long personId);
        IList<IDbStickyNote> GetAllNotesForPerson(long personId);

        /// <summary>
        /// Get all processed notes without notes marked as deleted
        /// </summary>
        IList<IDbStickyNote> GetProcessedAndNotDeleted();

        IEnumerable<IDbStickyNote> EnumerateAllObjects();
    }
}
