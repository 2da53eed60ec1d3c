/*
 * Command that sets the hidden flag of one change-log entry through the change-log manager and
 * undoes it by writing the opposite flag; both directions report ChangeLog as the event to fire.
 */
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandHideChangeLogEntry : VELBELIOCommand
	{
		private readonly int _id;
		private readonly bool _hide;
		private readonly IDbChangeLogManager _dataManager;

		public override EventsToFire EventsToFireAfterExecute
		{
			get { return EventsToFire.ChangeLog; }
		}

		public override EventsToFire EventsToFireAfterUnexecute
		{
			get { return EventsToFire.ChangeLog; }
		}

		public CommandHideChangeLogEntry(int id,
			bool hide,
			IDbChangeLogManager manager)
		{
			_id = id;
			_hide = hide;
			_dataManager = manager;
		}

		protected override void DoExecute()
		{
			_dataManager.HideMacroCommandById(_id, _hide);
		}

		protected override void DoUnexecute()
		{
			// Undo writes the negation of _hide, not a remembered earlier state, so hide=true is
			// undone by showing the entry.
			_dataManager.HideMacroCommandById(_id, !_hide);
		}
	}
}
