/*
 * Extends the table provider with sticky-note queries: the people notes belong to, the creators'
 * emails and each creator's latest note date.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the StickyNote table.</summary>
    public interface IStickyNoteProvider : IDataObjectProvider
    {
        IList<long> GetStickyNotePersonIDs(bool includeArchived, bool includeUnassigned);
        IList<string> GetAllCreatorEmails();
        DateTime? GetLastSNCreationDate(string creatorEmail);
    }
}
