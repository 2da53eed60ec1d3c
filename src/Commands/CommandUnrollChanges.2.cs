/*
 * Command boundary under the unroll title that wraps an UnrollMacroCommand; Execute runs that
 * macro and CancelCommand cancels the boundary.
 */
namespace VELBELIO.Data.NextDB.Commands
{
	using VELBELIO.Shared;
	using VELBELIO.Shared.Commands;

	public class CommandUnrollChanges : CommandBoundary
	{
		private readonly MacroCommand _rootCommand;

		public void CancelCommand()
		{
			this.Cancel();
		}

		public CommandUnrollChanges(UnrollMacroCommand macroCommand)
			: base(GlobalStrings.UnrollCommandTitle, CommandManager.Current, false, true, false, CommandOwner.User, null, CommandOperationType.None, macroCommand)
		{
			_rootCommand = macroCommand;
		}

		public void Execute()
		{
			_rootCommand.Execute();
		}
	}
}
