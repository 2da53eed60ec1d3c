/*
 * Stores an undo history: top-level macro commands go to one provider's table and their child
 * history commands to another. Reading rebuilds command objects from saved old and new value
 * dictionaries for listing or unrolling. Saving a child command first saves its root macro command
 * if the root has no Id. _macroCommandCount is seeded in the constructor, raised on save and
 * lowered on delete, and used at disposal to mark the oldest macro commands as deleted beyond a
 * configured maximum. The constructor starts a background task that purges leftover records;
 * SuspendCleaner pauses it and disposal cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Properties;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using VELBELIO.Shared.Tasks;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Works through the base data manager with the macro-command provider as its data provider and
    /// no metadata, and creating a row wrapper through CreateDbDataObject is not supported.
    /// </summary>
    public class DbChangeLogManager : DbDataManager, IDbChangeLogManager
    {
        /// <summary>
        /// Running count of stored macro commands; it is only checked against the configured
        /// maximum in ClearMacroCommandsByMaxCount, and DeleteCommandById never lets it go below
        /// zero.
        /// </summary>
        private int _macroCommandCount;
        private readonly IVelbelioDatabaseNext _nextDb;
        /// <summary>
        /// Column names matched by position with the values from a history command's ToValues(), so
        /// the order must match that output; Zip stops at the shorter sequence.
        /// </summary>
        private readonly IEnumerable<string> _commandFields = new[]
        {
            "ID", "ChangeMacroCommandID", "NewValues", "OldValues", "TableID", "OrderNumber", "Title", "Description"
        };

        /// <summary>
        /// Column names matched by position with MacroCommand.ToValues(); the ID entry is dropped
        /// on every write because the provider assigns it.
        /// </summary>
        private readonly IEnumerable<string> _macroCommandFields = new[]
        {
            "ID", "Title", "Description", "Date", "IsHidden", "Owner", "OwnerId", "Type", "Deleted"
        };

        /// <summary>
        /// Shared with the background cleanup task started in the constructor; cancelled and set to
        /// null by Dispose.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Backs SuspendCleaner; the cleanup loop waits on its token between rounds.
        /// </summary>
        private PauseTokenSource _pts = new PauseTokenSource();
        private bool _disposed;

        public DbChangeLogManager(IVelbelioDatabaseNext nextDb, IChangeCommandProvider changeCommandProvider,
            IChangeMacroCommandProvider changeMacroCommandProvider)
             :base(nextDb)
        {
            _nextDb = nextDb;
            ChangeCommandProvider = changeCommandProvider;
            ChangeMacroCommandProvider = changeMacroCommandProvider;
            // The provider's count is narrowed to int here.
            _macroCommandCount = (int) ChangeMacroCommandProvider.GetCount();

            // Fire-and-forget: the constructor returns before any cleanup has run.
            CleanUpDeleted(_cts.Token, _pts.Token);
        }

        protected override IDataObjectProvider DataProvider => ChangeMacroCommandProvider;
        protected override IDbDataObjectMetaData MetaData => null;

        public IChangeCommandProvider ChangeCommandProvider { get; }

        public IChangeMacroCommandProvider ChangeMacroCommandProvider { get; }
        /// <summary>
        /// An existing Id means the macro is already stored, so repeated calls add no duplicate
        /// row. Only DataIsNotAvailableException is handled here; other exceptions reach the
        /// caller.
        /// </summary>
        public void SaveCommand(MacroCommand macroCommand)
        {
            if (macroCommand.Id.HasValue)
                return;

            try
            {
                SaveMacroCommand(macroCommand);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
        }

        public void DeleteCommand(MacroCommand macroCommand)
        {
            // Clearing the Id afterwards lets a later SaveCommand insert the macro again as a new
            // row.
            DeleteCommandById(macroCommand.Id);
            if (macroCommand.Id != null)
                macroCommand.Id = null;
        }

        public bool HideMacroCommandById(int id, bool hidden = true)
        {
            return ChangeMacroCommandProvider.SetIsHidden(id, hidden);
        }

        public IList<CommandInfo> GetCommandInfoByMacroCommandId(int id)
        {
            // Rows whose Title or Description is not a string, including null, are skipped rather
            // than producing a partial CommandInfo.
            IEnumerable<CommandInfo> ienumerable()
            {
                foreach (var dataObject in GetCommandsByMacroCommandId(id))
                {
                    if (!(dataObject.Fields["Title"] is string title))
                        continue;

                    if (!(dataObject.Fields["Description"] is string description))
                        continue;

                    yield return new CommandInfo(title, description);
                }
            }

            // Materialized so the provider is queried once, during this call.
            return ienumerable().ToList();
        }

        public bool MacroCommandHasDetailedCommands(long macroCommandId)
        {
            return ChangeCommandProvider.MacroCommandHasDetailedCommands(macroCommandId);
        }


        public bool MacroCommandHasAtLeastTwoDetailedCommands(long macroCommandId)
        {
            return ChangeCommandProvider.MacroCommandHasAtLeastTwoDetailedCommands(macroCommandId);
        }


        public bool MacroCommandHasDetailedCommands(long macroCommandId, out long? singleMicroCommandId)
        {
            return ChangeCommandProvider.MacroCommandHasDetailedCommands(macroCommandId, out singleMicroCommandId);
        }


        public IList<long> GetDetailedCommandIdentifiersByMacroCommandId(long macroCommandId, CancellationToken ct)
        {
            return ChangeCommandProvider.GetDetailedCommandIdentifiersByMacroCommandId(macroCommandId, ct);
        }

        public CommandInfo GetDetailedCommandInfo(long microCommandId)
        {
            return ChangeCommandProvider.GetDetailedCommandInfo(microCommandId);
        }

        /// <summary>
        /// Example: with a maximum of 100 and a count of 103, all macro rows are enumerated,
        /// reversed, the first 100 of the reversed order are skipped, and the remaining ones (the
        /// first ones in provider order) are marked deleted rather than removed.
        /// </summary>
        private void ClearMacroCommandsByMaxCount()
        {
            var maxCommandCount = Settings.Default.MacroCommandsMaxCount;
            if (_macroCommandCount <= maxCommandCount)
                return;

            var ios = ChangeMacroCommandProvider.EnumerateAllObjects().Select(dataObject => (int) dataObject.Fields["ID"]).Reverse().Skip(maxCommandCount);
            foreach (int id in ios)
            {
                ChangeMacroCommandProvider.SetDeleted(id);
            }
        }

        /// <summary>
        /// A null Id gives an empty list, so nothing is removed and the count is unchanged.
        /// </summary>
        private void DeleteCommandById(long? macroCommandId)
        {
            // Child rows are removed in reverse of provider order, and the list is materialized
            // before removing.
            var dataObjects = GetCommandsByMacroCommandId(macroCommandId).Reverse().ToList();
            foreach (var dataObject in dataObjects)
            {
                dataObject.Remove();
            }

            if (macroCommandId.HasValue)
            {
                // remove command if it is empty
                if (dataObjects.Count == 0)
                {
                    var macro = ChangeMacroCommandProvider.GetObject(macroCommandId.Value);
                    macro?.Remove();
                }

                // Decremented for every call with an Id, whether or not any row was found.
                if (_macroCommandCount > 0)
                    _macroCommandCount--;
            }
        }

        /// <summary>
        /// Builds one UnrollMacroCommand that holds the chosen macro command and every later one.
        /// Example: with stored macros 5, 6, 7, 8 and commandId 7, SkipWhile drops 5 and 6, so 7
        /// and 8 are filled with their child commands and added; an unknown id adds nothing.
        /// </summary>
        public CommandUnrollChanges GetUnrollCommand(long commandId, IRunWithProgressService runService)
        {
            var unrollCommand = new UnrollMacroCommand(
                GlobalStrings.UnrollCommandTitle,
                this,
                runService);

            var commandsAfterTheCorrespondingCommand = ReadMacroCommands();

            // ReadMacroCommands is lazy, so each MacroCommand here is a fresh object built during
            // this enumeration and filled before it is added.
            foreach (var macroCommand in commandsAfterTheCorrespondingCommand.SkipWhile(x => x.Id != commandId))
            {
                foreach (var dataObject in GetCommandsByMacroCommandId(macroCommand.Id))
                {
                    VelbelioHistoryCommand command = ReadVelbelioCommand(dataObject);
                    if (command == null)
                        continue;

                    // Commands on the Tag table are added as stubs instead of the real command.
                    if (NeedToIgnoreCommandOnUnroll(command))
                        macroCommand.Add(command.ToStubCommand());
                    else
                        macroCommand.Add(command);
                }

                unrollCommand.Add(macroCommand);
            }

            return new CommandUnrollChanges(unrollCommand);
        }

        private IList<IDataObject> GetCommandsByMacroCommandId(long? macroCommandId)
        {
            // No provider call for an unsaved macro command.
            if (!macroCommandId.HasValue)
                return new List<IDataObject>();

            return ChangeCommandProvider.GetCommandsForMacroCommand(macroCommandId.Value);
        }

        public IEnumerable<MacroCommand> ReadMacroCommandsWithCommands()
        {
            // ToList is needed because ReadMacroCommands is a lazy Select: without it the children
            // would be added to objects that are then discarded, and enumerating the result would
            // build new empty MacroCommand instances.
            var commands = ReadMacroCommands().ToList();
            foreach (var macroCommand in commands)
            {
                foreach (var dataObject in GetCommandsByMacroCommandId(macroCommand.Id))
                {
                    VelbelioHistoryCommand command = ReadVelbelioCommand(dataObject);
                    if (command != null)
                        macroCommand.Add(command);
                }
            }

            return commands;
        }

        public IEnumerable<MacroCommand> ReadMacroCommandsWithoutCommands()
        {
            // Returns the lazy sequence, so each enumeration reads the provider again.
            return ReadMacroCommands();
        }

        private IEnumerable<MacroCommand> ReadMacroCommands()
        {
            // A null Deleted field counts as not deleted.
            var dataObjectsr = ChangeMacroCommandProvider.EnumerateAllObjects().Where(dataObject =>
                dataObject.Fields["Deleted"] == null || !(bool) dataObject.Fields["Deleted"]);

            MacroCommand macroCommand(IDataObject dataObject)
            {
                // Missing or non-DateTime Date falls back to the current UTC time, a null IsHidden
                // reads as false, and Owner, OwnerId and Type become nullable through ToNInt32.
                var mc = new MacroCommand(dataObject.Fields["Title"] as string)
                {
                    Id = ((int) dataObject.Fields["ID"]),
                    Title = dataObject.Fields["Title"] as string,
                    Description = dataObject.Fields["Description"] as string,
                    CreateDate = dataObject.Fields["Date"] as DateTime? ?? DateTime.UtcNow,
                    IsHidden = dataObject.Fields["IsHidden"] != null && (bool) dataObject.Fields["IsHidden"],
                    Owner = (CommandOwner?) dataObject.Fields["Owner"].ToNInt32(),
                    OwnerId = dataObject.Fields["OwnerId"].ToNInt32(),
                    Type = (CommandOperationType?) dataObject.Fields["Type"].ToNInt32()
                };
                return mc;
            }

            var results = dataObjectsr.Select(macroCommand);
            return results;
        }

        /// <summary>
        /// Chooses the command kind by which value set is empty: both empty gives null, old empty
        /// gives a create, new empty gives a delete, and otherwise an edit, except one
        /// dynamic-filter case. Example: old {ID: 4, ResultSetIsReady: false} and new
        /// {ResultSetIsReady: false} on a dynamic filter manager gives
        /// CommandInvalidateDynamicFilter for 4.
        /// </summary>
        private VelbelioHistoryCommand ReadVelbelioCommand(IDataObject dataObject)
        {
            var tableId = (int) dataObject.Fields["TableID"];
            var tableName = NextDbUtil.GetTableName(tableId);

            var manager = NextDB.ManagerByID((NextDbUtil.TableID) tableId);

            var oldValuesSerialized = dataObject.Fields["OldValues"] as string;
            var newValuesSerialized = dataObject.Fields["NewValues"] as string;

            // Persons values are turned into tuples right after deserializing, before the command
            // kind is chosen.
            var oldValues = DataObjectDictionarySerializer.DeserializeDictionary(tableName, oldValuesSerialized);
            ConvertDynamicFilterField(oldValues);
            var newValues = DataObjectDictionarySerializer.DeserializeDictionary(tableName, newValuesSerialized);
            ConvertDynamicFilterField(newValues);
            var tableId1 = (NextDbUtil.TableID) tableId;
            // Media correction runs before the emptiness check, so an edit that only touched
            // ModifiedTime or Thumbnail ends up with two empty sets and returns null.
            if (tableId1 == NextDbUtil.TableID.Media)
                CorrectMediaChanges(oldValues, newValues);

            if (oldValues.Count == 0 && newValues.Count == 0)
                return null;

            VelbelioHistoryCommand command;
            if (oldValues.Count == 0)
                command = new CommandCreateObject(manager, newValues, dataObject);
            else if (newValues.Count == 0)
                command = new CommandDeleteObject(manager, oldValues, NextDB.DbUndoManager, dataObject);
            else if (manager is IDbDynamicFilterManager dynamicFilterManager &&
                     oldValues.Count == 2 &&
                     oldValues.TryGetValue("ResultSetIsReady", out var isReadyObj) &&
                     isReadyObj is bool isReady &&
                     !isReady &&
                     newValues.TryGetValue("ResultSetIsReady", out var isNewReadyObj) &&
                     isNewReadyObj is bool isNewReady &&
                     !isNewReady &&
                     oldValues.TryGetValue("ID", out var IDObj))
            {
                var ID = (int) IDObj;
                command = new CommandInvalidateDynamicFilter(dynamicFilterManager, ID, dataObject);
            }
            else
                command = new CommandEditObject(manager, oldValues, newValues, dataObject);

            // The row's ID is stored as int and widened to long for the command.
            if (dataObject.AsDictionary().ContainsKey("ID"))
                command.Id = (long) (int) dataObject.Fields["ID"];

            return command;
        }

        /// <summary>
        /// For a create or delete, the single non-empty side keeps ModifiedTime converted from Unix
        /// epoch time; for an edit, ModifiedTime is dropped from both sides. Thumbnail is always
        /// dropped from both.
        /// </summary>
        private static void CorrectMediaChanges(IDictionary<string, object> oldChanges,
            IDictionary<string, object> newChanges)
        {
            if (oldChanges.Count == 0 && newChanges.Count != 0)
            {
                RestoreModifyTimeIfExist(newChanges);
            }
            else if (oldChanges.Count != 0 && newChanges.Count == 0)
            {
                RestoreModifyTimeIfExist(oldChanges);
            }
            else
            {
                oldChanges.Remove("ModifiedTime");
                newChanges.Remove("ModifiedTime");
            }
            oldChanges.Remove("Thumbnail");
            newChanges.Remove("Thumbnail");
        }

        private static void ConvertDynamicFilterField(IDictionary<string, object> changes)
        {
            // Only the Persons entry is converted, and only when present; a non-string value gives
            // null input and so an empty array.
            if (changes.TryGetValue("Persons", out var enumerableValue))
            {
                changes["Persons"] = StringToEnumerableTuple(enumerableValue as string);
            }
        }

        /// <summary>
        /// Example: "[(1, 2),(3, 4)]" is trimmed to "(1, 2),(3, 4)", split on ")," into "(1, 2" and
        /// "(3, 4)", trimmed to "1, 2" and "3, 4", and parsed into (1,2) and (3,4); Convert.ToInt64
        /// accepts the spaces around the numbers.
        /// </summary>
        public static IEnumerable<Tuple<long, long>> StringToEnumerableTuple(string value)
        {
            try
            {
                return value
                    .Trim('[', ']')
                    .Split(new[] { ")," }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim(')', ' ', '('))
                    .Select(x => x.Split(',').Select(y => Convert.ToInt64(y)).ToList())
                    .Select(x => new Tuple<long, long>(x[0], x[1])).ToArray();
            }
            catch
            {
                // ignored
            }

            return new Tuple<long, long>[0];
        }

        private static void RestoreModifyTimeIfExist(IDictionary<string, object> values)
        {
            if (values.ContainsKey("ModifiedTime"))
            {
                values["ModifiedTime"] =
                    SQLiteDateTimeConverter.FromUnixEpochTime(values["ModifiedTime"].ToInt64());
            }
        }

        /// <summary>
        /// Depth-first walk that yields a macro command before its children, recursing into nested
        /// macro commands.
        /// </summary>
        private static IEnumerable<VELBELIOCommand> EnumerateCommands(VELBELIOCommand command)
        {
            if (command is MacroCommand macroCommand)
            {
                yield return macroCommand;

                foreach (var childCommand in macroCommand.Commands)
                {
                    foreach (var velbelioCommand in EnumerateCommands(childCommand))
                    {
                        yield return velbelioCommand;
                    }
                }
            }
            else
            {
                yield return command;
            }
        }

        /// <summary>
        /// Only an unsaved root macro command is stored; nested macro commands and already saved
        /// ones are left alone.
        /// </summary>
        private void SaveMacroCommand(MacroCommand command)
        {
            if (command.Id != null)
                return;

            if (command.Parent != null)
                return;

            var values = _macroCommandFields.Zip(command.ToValues(), (name, value) => new
                {
                    name,
                    value
                })
                .Where(nameValue => !"ID".Equals(nameValue.name))
                .ToDictionary(x => x.name, x => x.value);

            // The provider's new row id becomes the command's Id, which also makes later
            // SaveCommand calls return early.
            command.Id = ChangeMacroCommandProvider.CreateObjectWithData(values);
            _macroCommandCount++;
        }

        /// <summary>
        /// Returns null unless both this command and its root are history commands. The root is
        /// saved first so that it has an Id before the child row is created.
        /// </summary>
        public IDataObject SaveCommand(VelbelioHistoryCommand historyCommand)
        {
            var command = historyCommand.Parent?.RootCommand;
            if (command?.IsHistoryCommand != true || !historyCommand.IsHistoryCommand)
                return null;

            if (command.Id == null)
                SaveCommand(command);

            var values = _commandFields.Zip(
                    historyCommand.ToValues(), (name, value) => new
                    {
                        name,
                        value
                    })
                .Where(c => c.value != null)
                .ToDictionary(x => x.name, x => x.value);

            // The final flag is true only for immediate edits and dynamic-filter invalidations.
            return ChangeCommandProvider.CreateAndReturnObjectWithData(historyCommand.TableId,
                historyCommand.ObjectId, values, historyCommand is CommandImmediateEditObject || historyCommand is CommandInvalidateDynamicFilter);
        }

        /// <summary>
        /// Returns without writing for a null, unsaved or non-history macro command, but throws
        /// when a saved Id has no row.
        /// </summary>
        public void UpdateCommand(MacroCommand macroCommand)
        {
            if (macroCommand?.Id == null || macroCommand.IsHistoryCommand == false)
                return;

            var dataObject = ChangeMacroCommandProvider.GetObject(macroCommand.Id.Value);
            if (dataObject == null)
                throw new Exception("Data object not found!");

            var values = _macroCommandFields.Zip(macroCommand.ToValues(), (name, value) => new
                {
                    name,
                    value
                })
                .Where(nameValue => !"ID".Equals(nameValue.name));

            foreach (var nameValue in values)
            {
                // Every field except ID is overwritten, nulls included, then saved once.
                dataObject.Fields[nameValue.name] = nameValue.value;
            }

            dataObject.Save();
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Waits one second, then repeats purge rounds 100 ms apart while either call reports work.
        /// Because of ||, RemoveDeleted runs only in a round where DeleteEmpty returns false.
        /// </summary>
        private void CleanUpDeleted(CancellationToken token, PauseToken pauseToken)
        {
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(1000, token);
                    // A pause blocks here until resumed or cancelled.
                    await pauseToken.WaitWhilePausedAsync(token);
                    token.ThrowIfCancellationRequested();

                    while (ChangeMacroCommandProvider.DeleteEmpty() || ChangeCommandProvider.RemoveDeleted())
                    {
                        await Task.Delay(100, token);
                        await pauseToken.WaitWhilePausedAsync(token);
                        token.ThrowIfCancellationRequested();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }, token);
        }

        /// <summary>
        /// Pausing takes effect at the loop's next wait, not in the middle of a provider call.
        /// </summary>
        public bool SuspendCleaner
        {
            get => _pts.IsPaused;
            set => _pts.IsPaused = value;
        }


        protected static bool NeedToIgnoreCommandOnUnroll(VelbelioHistoryCommand command)
        {
            // Only the Tag table is treated this way.
            return command.TableId == (int) NextDbUtil.TableID.Tag;
        }

        public void Dispose()
        {
            Dispose(_disposed);
        }

        /// <summary>
        /// The first call cancels the cleanup task, drops both token sources and trims the stored
        /// history to the configured maximum; errors while trimming go to HandleException. Later
        /// calls only set the flag.
        /// </summary>
        private void Dispose(bool disposed)
        {
            if (!disposed)
            {
                _cts.Cancel();
                _cts = null;
                _pts = null;

                try
                {
                    ClearMacroCommandsByMaxCount();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }

            _disposed = true;
        }


    }

}
