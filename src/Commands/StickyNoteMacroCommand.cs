/*
 * Macro command for sticky note changes that fires no events after execute or undo and is not a
 * history command unless asked.
 */
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    public class StickyNoteMacroCommand : MacroCommand
    {
        public StickyNoteMacroCommand(string name, bool isHistoryCommand = false) : base(name, isHistoryCommand)
        { }

        public override EventsToFire EventsToFireAfterExecute => EventsToFire.None;
        public override EventsToFire EventsToFireAfterUnexecute => EventsToFire.None;
    }
}
