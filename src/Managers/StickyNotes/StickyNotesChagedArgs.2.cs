/*
 * Event data for one person's sticky-note changes: the added notes, the updated notes and the IDs
 * of deleted ones. Values are set only in the constructor, and the lists are stored as given.
 */
namespace VELBELIO.Data.NextDB.Managers.StickyNotes
{
	using System;
	using System.Collections.Generic;

	using VELBELIO.Data.DB;

	public class StickyNotesChagedArgs : EventArgs
	{
		public StickyNotesChagedArgs(long personID, IList<IDbStickyNote> added, IList<IDbStickyNote> updated, IList<int> deletedIds)
		{
			this.PersonID = personID;
			this.Added = added;
			this.Updated = updated;
			this.DeletedIds = deletedIds;
		}

		public long PersonID { get; private set; }

		public IList<IDbStickyNote> Added { get; private set; }

		public IList<IDbStickyNote> Updated { get; private set; }

		public IList<int> DeletedIds { get; private set; }
	}
}
