/*
 * Event arguments for sticky note changes on one person. One type carries the notes added, the
 * notes updated and the IDs deleted, and the other carries a new count. Both take all their values
 * in the constructor and expose them through private setters.
 */
using VELBELIO.Data.DB;
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers.StickyNotes
{
    public class StickyNotesChagedArgs : EventArgs
    {
        /// <summary>
        /// The lists are stored as passed, not copied, so a null list or later changes by the
        /// caller show through to handlers.
        /// </summary>
        public StickyNotesChagedArgs(long personID, IList<IDbStickyNote> added, IList<IDbStickyNote> updated, IList<int> deletedIds)
        {
            PersonID = personID;
            Added = added;
            Updated = updated;
            DeletedIds = deletedIds;
        }

        public long PersonID { get; private set; }
        public IList<IDbStickyNote> Added { get; private set; }
        public IList<IDbStickyNote> Updated { get; private set; }
        public IList<int> DeletedIds { get; private set; }
    }

    public class StickyNotesCountChagedArgs : EventArgs
    {
        public StickyNotesCountChagedArgs(long personID, int count)
        {
            PersonID = personID;
            Count = count;
        }

        public long PersonID { get; private set; }

        public int Count { get; private set; }
    }
}
