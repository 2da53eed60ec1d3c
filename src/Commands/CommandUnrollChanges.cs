/*
 * Command boundary that runs a rollback: it registers as a global rollback operation with the
 * given unroll macro as root, and Execute runs that macro directly. CancelCommand exposes the base
 * class's Cancel.
 */
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandUnrollChanges : CommandBoundary
    {
        private readonly MacroCommand _rootCommand;

        public void CancelCommand()
        {
            Cancel();
        }

        public CommandUnrollChanges(UnrollMacroCommand macroCommand)
            : base(GlobalStrings.UnrollCommandTitle, CommandManager.Current, false,
                true, false, owner: CommandOwner.Global, operationType: CommandOperationType.Rollback, rootCommand: macroCommand)
        {
            _rootCommand = macroCommand;
        }

        public void Execute()
        {
            _rootCommand.Execute();
        }
    }
}
