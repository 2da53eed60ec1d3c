/*
 * Contract for keeping macro commands in a change log: saving, updating and deleting them, reading
 * them with or without their nested commands, hiding one by id, and building a
 * CommandUnrollChanges for a stored command id with a progress service.
 */
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbChangeLogManager : IDbDataManager, IDetailedMicroCommandInfoProvider
    {
        void SaveCommand(MacroCommand macroCommand);
        void UpdateCommand(MacroCommand macroCommand);
        void DeleteCommand(MacroCommand macroCommand);
        CommandUnrollChanges GetUnrollCommand(long commandId, IRunWithProgressService runService);
        IEnumerable<MacroCommand> ReadMacroCommandsWithCommands();
        IEnumerable<MacroCommand> ReadMacroCommandsWithoutCommands();
        bool HideMacroCommandById(int id, bool hidden = true);
        bool SuspendCleaner { get; set; }
        IDataObject SaveCommand(VelbelioHistoryCommand command);
        IList<CommandInfo> GetCommandInfoByMacroCommandId(int id);
    }
}
