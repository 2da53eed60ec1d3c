using System;
using System.Collections.Generic;
using System.Threading;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.User.UndoRedo.ChangeLog;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Managers
{
  /// <summary>The command manager is mainly used internally by the command engine, but there might also be times from where you would want to create commands for series of actions. </summary>
	public interface IDbChangeLogManager : IDbDataManager, IDetailedMicroCommandInfoProvider
	{
		/// <summary>Updates the name and time</summary>
		/// <param name="macroCommand"></param>
		void UpdateCommand(MacroCommand macroCommand);
		/// <summary>
		/// Counterpart of UpdateCommand for the same MacroCommand type.
		/// </summary>
		void DeleteCommand(MacroCommand macroCommand);

		/// <summary>
		/// Looks up the command by a long id, while HideMacroCommandById and
		/// GetCommandInfoByMacroCommandId take int ids.
		/// </summary>
		CommandUnrollChanges GetUnrollCommand(long commandId, IRunWithProgressService runService, bool ignoreErrors);

		/// <summary>
		/// IEnumerable<MacroCommand>
		/// for UndoManager
		/// </summary>
		/// <returns></returns>
		IEnumerable<MacroCommand> ReadMacroCommandsWithCommands();

		/// <summary>
		/// IEnumerable<MacroCommand>
		/// for UndoManager
		/// </summary>
		/// <returns></returns>
		IEnumerable<MacroCommand> ReadMacroCommandsWithoutCommands();

		/// <summary>
		/// Makes MacroCommand hidden in undo menu
		/// </summary>
		/// <param name="id"></param>
		/// <param name="hidden"></param>
		/// <returns></returns>
		bool HideMacroCommandById(int id, bool hidden = true);

		/// <summary>Gets or sets a flag to avoid a Command being cleared out if the result is 0 objects. Used for the undo/redo command framework.</summary>
		bool SuspendCleaner { get; set; }

		/// <summary>Gets the number of commands in the current command stack.</summary>
		long MacroCommandCount { get; }

		/// <summary>
		/// Returns the stored entry as an IDataObject.
		/// </summary>
		IDataObject SaveCommand(VelbelioHistoryCommand command);

		IList<CommandInfo> GetCommandInfoByMacroCommandId(int id);

		/// <summary>
		/// Reports progress as a double and accepts a CancellationToken, so callers can request an
		/// early stop of a long run.
		/// </summary>
		void ReduceChangeLogSize(long changeLogSize, IProgress<double> progressCallback, CancellationToken token);
	}
}
