/*
 * Event data carrying a person ID and that person's sticky-note count, fixed at construction.
 */
namespace VELBELIO.Data.NextDB.Managers.StickyNotes
{
	using System;

	public class StickyNotesCountChagedArgs : EventArgs
	{
		public StickyNotesCountChagedArgs(long personID, int count)
		{
			this.PersonID = personID;
			this.Count = count;
		}

		public long PersonID { get; private set; }

		public int Count { get; private set; }
	}
}
