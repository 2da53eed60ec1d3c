/*
 * Declares read-only look-ups that, for a macro command id, tell whether it has detailed (micro)
 * commands, list their ids, and fetch the CommandInfo of one micro command id.
 */
using System.Collections.Generic;
using System.Threading;

namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Look-ups of the logged commands of a macro command.
    /// </summary>
    public interface IDetailedMicroCommandInfoProvider
    {
        bool MacroCommandHasDetailedCommands(long macroCommandId);

        bool MacroCommandHasAtLeastTwoDetailedCommands(long macroCommandId);

        bool MacroCommandHasDetailedCommands(long macroCommandId, out long? singleMicroCommandId);

        IList<long> GetDetailedCommandIdentifiersByMacroCommandId(long macroCommandId, CancellationToken ct);

        CommandInfo GetDetailedCommandInfo(long microCommandId);
    }
}
