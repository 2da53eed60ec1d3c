/*
 * Hides or shows one change log macro entry by ID through the change log manager, as an undoable
 * command that fires no events. Undo passes the opposite of the requested flag, not the entry's
 * earlier state.
 */
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandHideChangeLogEntry : VELBELIOCommand
    {
        private readonly int _id;
        private readonly bool _hide;
        private readonly IDbChangeLogManager _dataManager;

        public override EventsToFire EventsToFireAfterExecute => EventsToFire.None;
        public override EventsToFire EventsToFireAfterUnexecute => EventsToFire.None;
        public CommandHideChangeLogEntry(int id, bool hide, IDbChangeLogManager manager)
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
            _dataManager.HideMacroCommandById(_id, !_hide);
        }
    }
}
