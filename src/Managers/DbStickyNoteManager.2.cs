/*
 * Data manager for sticky notes backed by the given provider, wrapping each record in a
 * NextDbStickyNote bound to this manager. It creates notes with all status flags cleared and
 * queries them by person and by the IsProcessed, IsRead and IsDeleted flags through the base-class
 * filter helpers. It can also enumerate every stored note as a managed object.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DB;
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
            // Called after the field is set, so DataProvider returns the provider during setup.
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

        public IDbStickyNote CreateStickyNote(long personID, string noteID, string text, string creatorEmail, string creatorAlias, string authorID, long? authorPersonID, DateTime createDate,
            DateTime updateDate)
        {
            Console.WriteLine("CreateStickyNote SNGuid: " + noteID + ", text-" + text);

            // A new note starts unread, unprocessed, not a hint, and not detached, updated or
            // deleted; authorPersonID may be null.
            var sortedValues = new Dictionary<string, object>
                               {
                                   {"PersonID", personID},
                                   {"NoteID", noteID},
                                   {"Text", text},
                                   {"CreatorEmail", creatorEmail},
                                   {"CreatorAlias", creatorAlias},
                                   {"IsHint", false},
                                   {"IsRead", false},
                                   {"IsProcessed", false},
                                   {"IsDetached", false},
                                   {"IsUpdated", false},
                                   {"CreateDate", createDate},
                                   {"UpdateDate", updateDate},
                                   {"AuthorID", authorID},
                                   {"AuthorPersonID", authorPersonID},
                                   {"IsDeleted", false}
                               };
            return InsertNewDataObject<IDbStickyNote>(sortedValues);
        }

        public IList<IDbStickyNote> GetNotesForPerson(long personId)
        {
            // Placeholders bind to the array in order, here PersonID = personId and IsProcessed =
            // false, so only open notes are returned.
            return GetObjectsByFilter<IDbStickyNote>("PersonID=? AND IsProcessed=?", new object[]{personId, false});
        }

        public int GetNotesCountForPerson(long personId)
        {
            // Same filter as GetNotesForPerson, but only the count is read, and it is narrowed to
            // int.
            return (int) GetNumberOfObjectsByFilter("PersonID=? AND IsProcessed=?", new object[] { personId, false });
        }

	    public int GetUnreadNotesCount(long personId)
        {
            // Adds IsRead=false, so a person with 3 open notes, 1 of them read, gives 2.
            return (int)GetNumberOfObjectsByFilter("PersonID=? AND IsProcessed=? AND IsRead=?", new object[] { personId, false, false });
        }
        
        public IList<IDbStickyNote> GetAllNotesForPerson(long personId)
        {
            // No flag filter here, so processed and deleted notes are included.
            return GetObjectsByFilter<IDbStickyNote>("PersonID=?", new object[] { personId});
        }

        public IList<IDbStickyNote> GetProcessedAndNotDeleted()
        {
            // Spans all persons and returns processed notes whose IsDeleted flag is false.
            return GetObjectsByFilter<IDbStickyNote>("IsProcessed=? AND IsDeleted=?", new object[] { true, false });
        }

		public IEnumerable<IDbStickyNote> EnumerateAllObjects()
		{
			// Maps each raw provider object to its managed note through Get<IDbStickyNote>.
			return new DbObjectsEnumerable<IDbStickyNote>(DataProvider.EnumerateAllObjects(), Get<IDbStickyNote>);
		}
	}
}
