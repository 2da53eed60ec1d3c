/*
 * Declares the sticky note manager. It covers creating notes with their person, author and dates,
 * and listing them by person, creator or deleted state. It also counts notes in several ways and
 * reports pending changes and the latest creation date for a creator.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbStickyNoteManager : IDbDataManager
    {
        /// <summary>
        /// Every field is given at creation, including isDeleted and both dates. AuthorPersonID is
        /// nullable.
        /// </summary>
        IDbStickyNote CreateStickyNote(long personID, string personName, string noteID,  string text, string creatorEmail, string creatorAlias, string AuthorID, long? AuthorPersonID, bool isDeleted, DateTime createDate, DateTime updateDate);

        IList<IDbStickyNote> GetNotes();
        IList<IDbStickyNote> GetDeletedNotes();
        IList<IDbStickyNote> GetNotesForPerson(long personId);
        /// <summary>
        /// Takes a list of nullable ints, unlike the single long id used above.
        /// </summary>
        IList<IDbStickyNote> GetNotesForPersons(IList<int?> personId);
        IList<IDbStickyNote> GetNotesByCreator(string creatorEmail);

        int GetNotesCount();
        int GetDeletedNotesCount();
        /// <summary>
        /// An overload that counts notes by ProcessingStatus.
        /// </summary>
        int GetNotesCount(ProcessingStatus status);
        int GetNotesCountForPerson(long personId);
        int GetNotesCountByCreator(string creatorEmail);
        int GetDeletedNotesCountByCreator(string creatorEmail);
        int GetReadNotesCount();
        int GetUnreadNotesCount();
        int GetCompletedStickyNoteCount();
        int GetNotCompletedNotesCountForPerson(long personId);
        IList<IDbStickyNote> GetAllNotesForPerson(long personId);

        IEnumerable<IDbStickyNote> EnumerateAllObjects();

        /// <summary>
        /// Two flags choose whether archived notes and unassigned notes are included.
        /// </summary>
        IList<long> GetStickyNotePersonIDs(bool includeArchived, bool includeUnassigned);
        IList<string> GetAllCreatorEmails();

        IList<IDbStickyNote> GetPendingChangesItems();

        /// <summary>
        /// Nullable, so no date may be returned.
        /// </summary>
        DateTime? GetLastSNCreationDate(string creatorEmail);
    }
}
