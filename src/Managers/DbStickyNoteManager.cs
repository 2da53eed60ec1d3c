/*
 * Manages sticky-note records tied to persons, using the DbDataManager base with an
 * IStickyNoteProvider as its data source and wrapping each row in a NextDbStickyNote. Creation
 * fills a column dictionary with a fixed starting state (not a hint, unread, not liked, no pending
 * changes) plus the caller's fields and dates. Queries are SQL filter fragments with ?
 * placeholders, passed to the base GetObjectsByFilter and GetNumberOfObjectsByFilter. Many of them
 * exclude rows flagged IsDeleted, and every count is cast to int. Person ID lists, creator emails
 * and the last creation date are fetched from the provider directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;

namespace VELBELIO.Data.NextDB.Managers
{
  public class DbStickyNoteManager : DbDataManager, IDbStickyNoteManager
  {
    private IStickyNoteProvider _stickyNoteProvider;

    public DbStickyNoteManager(IVelbelioDatabaseNext nextDB, IStickyNoteProvider stickyNoteProvider)
      : base(nextDB)
    {
      _stickyNoteProvider = stickyNoteProvider;
      OnProviderSetup(_stickyNoteProvider);
    }

    protected override IDataObjectProvider DataProvider
    {
      get { return _stickyNoteProvider; }
    }

    protected override IDbDataObjectMetaData MetaData
    {
      get { return NextDbUtil.StickyNote; }
    }

    protected override IDbDataObject CreateDbDataObject(IDataObject ido)
    {
      return CreateDbDataObjectImpl(ido);
    }

    private NextDbStickyNote CreateDbDataObjectImpl(IDataObject ido)
    {
      return new NextDbStickyNote(ido, this);
    }

    /// <summary>
    /// Both dates come from the caller rather than the clock. ProcessingStatus is stored as the int
    /// value of Unread, and AuthorPersonID may be null.
    /// </summary>
    public IDbStickyNote CreateStickyNote(
      long personID,
      string personName,
      string noteID,
      string text,
      string creatorEmail,
      string creatorAlias,
      string authorID,
      long? authorPersonID,
      bool isDeleted,
      DateTime createDate,
      DateTime updateDate)
    {
      Console.WriteLine("CreateStickyNote SNGuid: " + noteID + ", text-" + text);
      var data = new Dictionary<string, object>();
      data["PersonID"] = personID;
      data["PersonName"] = personName;
      data["NoteID"] = noteID;
      data["Text"] = text;
      data["CreatorEmail"] = creatorEmail;
      data["CreatorAlias"] = creatorAlias;
      data["IsHint"] = false;
      data["IsDeleted"] = isDeleted;
      data["ProcessingStatus"] = (int)ProcessingStatus.Unread;
      data["IsLiked"] = false;
      data["AuthorID"] = authorID;
      data["AuthorPersonID"] = authorPersonID;
      data["HasPendingChanges"] = 0;
      data["CreateDate"] = createDate;
      data["UpdateDate"] = updateDate;
      return InsertNewDataObject<IDbStickyNote>(data);
    }

    public IList<IDbStickyNote> GetNotes()
    {
      return GetObjectsByFilter<IDbStickyNote>("IsDeleted = 0");
    }

    public IList<IDbStickyNote> GetDeletedNotes()
    {
      return GetObjectsByFilter<IDbStickyNote>("IsDeleted=?", true);
    }

    public IList<IDbStickyNote> GetNotesForPerson(long personId)
    {
      // Person ID 0 selects unassigned notes and matches both a NULL and a 0 PersonID, since an
      // equality test alone would not match NULL rows.
      if (personId == 0)
        return GetObjectsByFilter<IDbStickyNote>("IsDeleted = 0 AND (PersonID IS NULL OR PersonID = 0)");
      else
        return GetObjectsByFilter<IDbStickyNote>("IsDeleted = 0 AND PersonID=?", personId);
    }

    public IList<IDbStickyNote> GetNotesForPersons(IList<int?> personId)
    {
      // A null or empty list returns a new empty list without querying, which also avoids
      // producing an empty IN ().
      if (personId != null && personId.Any())
      {
        // The IDs are joined into a literal list. For example, [3, 8] gives PersonID IN (3,8).
        var arr = string.Join(",", personId.ToArray());
        return GetObjectsByFilter<IDbStickyNote>("IsDeleted = 0 AND PersonID IN (" + arr + ")");
      }
      else
      {
        return new List<IDbStickyNote>();
      }
    }

    public IList<IDbStickyNote> GetNotesByCreator(string creatorEmail)
    {
      // COLLATE NOCASE makes the email comparison case-insensitive.
      return GetObjectsByFilter<IDbStickyNote>("IsDeleted = 0 AND CreatorEmail=? COLLATE NOCASE", creatorEmail);
    }

    public int GetNotesCountForPerson(long personId)
    {
      return (int)GetNumberOfObjectsByFilter("PersonID=? AND IsDeleted = 0", personId);
    }

    public int GetNotesCountByCreator(string creatorEmail)
    {
      // IsDeleted is bound as a bool parameter here, where other queries compare it with the
      // literal 0.
      return (int)GetNumberOfObjectsByFilter("CreatorEmail=? COLLATE NOCASE AND  IsDeleted=?", creatorEmail, false);
    }

    public int GetDeletedNotesCountByCreator(string creatorEmail)
    {
      return (int)GetNumberOfObjectsByFilter("CreatorEmail=? COLLATE NOCASE AND  IsDeleted=?", creatorEmail, true);
    }

    public int GetUnreadNotesCount()
    {
      // Counts by status alone, so deleted notes are included.
      return GetNotesCount(ProcessingStatus.Unread);
    }

    public int GetCompletedStickyNoteCount()
    {
      return GetNotesCount(ProcessingStatus.Completed);
    }

    public int GetNotCompletedNotesCountForPerson(long personId)
    {
      // Every status other than Completed counts, for example Unread, and deleted notes are
      // excluded.
      return (int)GetNumberOfObjectsByFilter("PersonID=? AND ProcessingStatus<>? AND IsDeleted = 0", personId, (int)ProcessingStatus.Completed);
    }

    public IList<IDbStickyNote> GetAllNotesForPerson(long personId)
    {
      // Includes deleted notes, unlike GetNotesForPerson, and has no special case for person 0.
      return GetObjectsByFilter<IDbStickyNote>("PersonID=?", personId);
    }

    public int GetReadNotesCount()
    {
      // Counts every status other than Unread across all notes, deleted ones included.
      return (int)GetNumberOfObjectsByFilter("ProcessingStatus <> ?", ProcessingStatus.Unread);
    }

    public int GetNotesCount(ProcessingStatus status)
    {
      return (int)GetNumberOfObjectsByFilter("ProcessingStatus = ?", (int)status);
    }

    public int GetNotesCount()
    {
      return (int)GetNumberOfObjectsByFilter("IsDeleted = 0");
    }

    public int GetDeletedNotesCount()
    {
      return (int)GetNumberOfObjectsByFilter("IsDeleted <> 0");
    }

    public IEnumerable<IDbStickyNote> EnumerateAllObjects()
    {
      return new DbObjectsEnumerable<IDbStickyNote>(DataProvider.EnumerateAllObjects(false), Get<IDbStickyNote>);
    }

    public IList<long> GetStickyNotePersonIDs(bool includeArchived, bool includeUnassigned)
    {
      return _stickyNoteProvider.GetStickyNotePersonIDs(includeArchived, includeUnassigned);
    }

    public IList<string> GetAllCreatorEmails()
    {
      return _stickyNoteProvider.GetAllCreatorEmails();
    }

    public IList<IDbStickyNote> GetPendingChangesItems()
    {
      // Returns notes with a nonzero HasPendingChanges, whether deleted or not.
      return GetObjectsByFilter<IDbStickyNote>("HasPendingChanges <> ?", 0);
    }

    public DateTime? GetLastSNCreationDate(string creatorEmail)
    {
      return _stickyNoteProvider.GetLastSNCreationDate(creatorEmail);
    }
  }
}
