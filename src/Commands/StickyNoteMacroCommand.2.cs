/*
 * Macro command that reports ChangeLog as the event to fire after both execute and undo; by
 * default it is not a history command.
 */
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
	public class StickyNoteMacroCommand : MacroCommand
	{
		public StickyNoteMacroCommand(string name, bool isHistoryCommand = false) : base(name, isHistoryCommand)
		{
		}

		public override EventsToFire EventsToFireAfterExecute
		{
			get { return EventsToFire.ChangeLog; }
		}

		public override EventsToFire EventsToFireAfterUnexecute
		{
			get { return EventsToFire.ChangeLog; }
		}
	}
}
