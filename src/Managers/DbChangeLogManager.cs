/*
 * Records undo history as macro-command rows and child-command rows through two providers, and
 * turns those rows back into command objects. Saving a child command first saves its root macro
 * command, so the macro has an Id before the child row is written. Reading rebuilds each macro,
 * deserializes each child's old and new values, and picks a create, delete, invalidate or edit
 * command depending on which side is empty. GetUnrollCommand gathers the selected macro and every
 * macro enumerated after it into one unroll command. A background task started in the constructor
 * purges empty macros and deleted child rows; SuspendCleaner pauses it and Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using VELBELIO.Shared.Tasks;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbChangeLogManager : DbDataManager, IDbChangeLogManager, IDetailedMicroCommandInfoProvider, IDisposable
    {
        private readonly IVelbelioDatabaseNext _nextDb;
        /// <summary>
        /// Column names that Zip pairs by position with historyCommand.ToValues(), so this order
        /// must match the order of those values. Zip stops at the shorter of the two sequences.
        /// </summary>
        private readonly IEnumerable<string> _commandFields =
            new[] { "ID", "ChangeMacroCommandID", "NewValues", "OldValues", "TableID", "OrderNumber", "Title", "Description" };
        /// <summary>
        /// Column names paired by position with MacroCommand.ToValues(). The "ID" pair is filtered
        /// out on both save and update, so the Id is never written from here.
        /// </summary>
        private readonly IEnumerable<string> _macroCommandFields =
            new[] { "ID", "Title", "Description", "Date", "IsHidden", "Owner", "OwnerId", "Type", "Deleted" };
        private bool _disposed;
        /// <summary>
        /// Cancels the cleaner task. Dispose cancels it and then sets it to null.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Pause source the cleaner waits on between batches. SuspendCleaner reads and writes it,
        /// so it must not be used after Dispose sets it to null.
        /// </summary>
        private PauseTokenSource _pts = new PauseTokenSource();

        public DbChangeLogManager(
            IVelbelioDatabaseNext nextDb,
            IChangeCommandProvider changeCommandProvider,
            IChangeMacroCommandProvider changeMacroCommandProvider)
            : base(nextDb)
        {
            _nextDb = nextDb;
            ChangeCommandProvider = changeCommandProvider;
            ChangeMacroCommandProvider = changeMacroCommandProvider;
            // Fire-and-forget: the cleaner starts with a one-second delay, so the constructor
            // returns at once.
            CleanUpDeleted(_cts.Token, _pts.Token);
        }

        protected override IDataObjectProvider DataProvider => ChangeMacroCommandProvider;

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            // Objects are created through the two providers instead, so the base-class creation
            // path throws.
            throw new NotSupportedException();
        }

        protected override IDbDataObjectMetaData MetaData => null;

        public IChangeCommandProvider ChangeCommandProvider { get; }

        public IChangeMacroCommandProvider ChangeMacroCommandProvider { get; }

        private void SaveCommand(MacroCommand macroCommand)
        {
            // Don't save already saved commands.
            if (macroCommand.Id != null)
            {
                return;
            }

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
            // Removes the child rows first, then the macro row. Clearing Id afterwards means a
            // later save will create a new row instead of being skipped.
            DeleteCommandById(macroCommand.Id);
            if (macroCommand.Id != null)
            {
                macroCommand.Id = null;
            }
        }

        public bool HideMacroCommandById(int id, bool hidden = true)
        {
            // Returns the provider's result unchanged.
            return ChangeMacroCommandProvider.SetIsHidden(id, hidden);
        }

        public IList<CommandInfo> GetCommandInfoByMacroCommandId(int id)
        {
            // ToList runs the local iterator immediately, so the caller gets a materialized list.
            return GetCommandIdentifiers(id).ToList();

            IEnumerable<CommandInfo> GetCommandIdentifiers(int macroCommandId)
            {
                foreach (var dataObject in GetCommandsByMacroCommandId(macroCommandId))
                {
                    // A row whose Title or Description is not a string, such as null, is skipped.
                    // The result can therefore be shorter than the number of child rows.
                    if (dataObject.Fields["Title"] is string title &&
                        dataObject.Fields["Description"] is string description)
                    {
                        yield return new CommandInfo(title, description);
                    }
                }
            }
        }

        #region IDetailedMicroCommandInfoProvider

        public bool MacroCommandHasDetailedCommands(long macroCommandId)
        {
            // These members delegate by casting the change command provider. The cast throws
            // InvalidCastException if that provider does not implement
            // IDetailedMicroCommandInfoProvider.
            return ((IDetailedMicroCommandInfoProvider)ChangeCommandProvider).MacroCommandHasDetailedCommands(macroCommandId);
        }

        public bool MacroCommandHasAtLeastTwoDetailedCommands(long macroCommandId)
        {
            return ((IDetailedMicroCommandInfoProvider)ChangeCommandProvider).MacroCommandHasAtLeastTwoDetailedCommands(macroCommandId);
        }

        public bool MacroCommandHasDetailedCommands(long macroCommandId, out long? singleMicroCommandId)
        {
            return ((IDetailedMicroCommandInfoProvider)ChangeCommandProvider).MacroCommandHasDetailedCommands(macroCommandId, out singleMicroCommandId);
        }

        public IList<long> GetDetailedCommandIdentifiersByMacroCommandId(
            long macroCommandId,
            CancellationToken ct)
        {
            return ((IDetailedMicroCommandInfoProvider)ChangeCommandProvider).GetDetailedCommandIdentifiersByMacroCommandId(macroCommandId, ct);
        }

        public CommandInfo GetDetailedCommandInfo(long microCommandId)
        {
            return ((IDetailedMicroCommandInfoProvider)ChangeCommandProvider).GetDetailedCommandInfo(microCommandId);
        }

        #endregion

        private void DeleteCommandById(long? macroCommandId)
        {
            // The list is fully built before any Remove call, and children are removed in the
            // reverse of the provider's order, all before the macro row.
            var commands = GetCommandsByMacroCommandId(macroCommandId).Reverse().ToList();
            foreach (var command in commands)
            {
                command.Remove();
            }

            if (macroCommandId.HasValue)
            {
                // A macro row that GetObject cannot find (null) is ignored.
                ChangeMacroCommandProvider.GetObject(macroCommandId.Value)?.Remove();
            }
        }

        // Generates command to restore objects that was changed
        public CommandUnrollChanges GetUnrollCommand(long commandId, IRunWithProgressService runService, bool ignoreErrors)
        {
            // Create a command to restore from the latest to the selected
            var macroCommand = new UnrollMacroCommand(
                GlobalStrings.UnrollCommandTitle,
                this,
                runService,
                ignoreErrors);

            // SkipWhile drops macros until the one whose Id equals commandId. If no Id matches,
            // nothing is added and the unroll command is empty.
            foreach (var historyCommand in ReadMacroCommands()
                .SkipWhile(x => x.Id != commandId))
            {
                foreach (var detailedCommand in GetCommandsByMacroCommandId(historyCommand.Id))
                {
                    // Rows whose old and new values are both empty come back as null and are
                    // skipped.
                    var detailed = ReadVelbelioCommand(detailedCommand);
                    if (detailed == null)
                    {
                        continue;
                    }

                    // Commands on the change-log table itself are added in their ToStubCommand
                    // form rather than as they are.
                    if (NeedToIgnoreCommandOnUnroll(detailed))
                    {
                        historyCommand.Add(detailed.ToStubCommand());
                    }
                    else
                    {
                        historyCommand.Add(detailed);
                    }
                }

                macroCommand.Add(historyCommand);
            }

            return new CommandUnrollChanges(macroCommand);
        }

        private IList<IDataObject> GetCommandsByMacroCommandId(long? macroCommandId)
        {
            // An unsaved macro (null Id) has no child rows, so an empty list is returned without
            // querying the provider.
            if (macroCommandId == null)
            {
                return new List<IDataObject>();
            }

            return ChangeCommandProvider.GetCommandsForMacroCommand(macroCommandId.Value);
        }

        public IEnumerable<MacroCommand> ReadMacroCommandsWithCommands()
        {
            // ToList keeps one set of MacroCommand instances. The children are added to these and
            // the same objects are returned; the lazy query would build fresh, childless objects
            // on each enumeration.
            var historyCommandsList = ReadMacroCommands().ToList();

            foreach (var command in historyCommandsList)
            {
                foreach (var detailedDataObject in GetCommandsByMacroCommandId(command.Id))
                {
                    var detailedCommand = ReadVelbelioCommand(detailedDataObject);
                    if (detailedCommand == null)
                    {
                        continue;
                    }

                    command.Add(detailedCommand);
                }
            }

            return historyCommandsList;
        }

        public IEnumerable<MacroCommand> ReadMacroCommandsWithoutCommands()
        {
            // Returns the lazy query, so every enumeration re-reads the provider and builds new
            // MacroCommand objects.
            return ReadMacroCommands();
        }

        private IEnumerable<MacroCommand> ReadMacroCommands()
        {
            // A row is excluded only when Deleted is true; a null Deleted counts as not deleted. A
            // missing Date falls back to the current UTC time, a null IsHidden becomes false, and
            // Owner and Type are null when their columns do not convert to an int.
            var results = ChangeMacroCommandProvider.EnumerateAllObjects().Where(dataObject => (dataObject.Fields["Deleted"] == null || !(bool)dataObject.Fields["Deleted"])).Select(dataObject => new MacroCommand(dataObject.Fields["Title"] as string)
            {
                Id = dataObject.Fields["ID"].ToInt32(),
                Title = dataObject.Fields["Title"] as string,
                Description = dataObject.Fields["Description"] as string,
                CreateDate = dataObject.Fields["Date"] is DateTime date ? date : DateTime.UtcNow,
                IsHidden = dataObject.Fields["IsHidden"] != null && (bool)dataObject.Fields["IsHidden"],
                Owner = dataObject.Fields["Owner"].ToNInt32() is int owner ? (CommandOwner?)owner : null,
                OwnerId = dataObject.Fields["OwnerId"].ToNInt32(),
                Type = dataObject.Fields["Type"].ToNInt32() is int type ? (CommandOperationType?)type : null
            });
            return results;
        }

        private VelbelioHistoryCommand ReadVelbelioCommand(IDataObject dataObject)
        {
            // TableID picks both the table name used for deserialization and the manager the
            // command will act on.
            var tableId = dataObject.Fields["TableID"].ToInt32();
            var tableName = NextDbUtil.GetTableName(tableId);
            var manager = NextDB.ManagerByID((NextDbUtil.TableID)tableId);
            var oldValuesString = dataObject.Fields["OldValues"] as string;
            var newValuesString = dataObject.Fields["NewValues"] as string;
            var oldValues = DataObjectDictionarySerializer.DeserializeDictionary(tableName, oldValuesString);
            // Persons values arrive as text and are turned into id pairs on both sides before the
            // command is built.
            ConvertDynamicFilterField(oldValues);
            var newValues = DataObjectDictionarySerializer.DeserializeDictionary(tableName, newValuesString);
            ConvertDynamicFilterField(newValues);
            // Media values are normalized before the empty check. An edit that touched only
            // ModifiedTime and Thumbnail ends with both sides empty and returns null.
            if (tableId == (int)NextDbUtil.TableID.Media)
            {
                CorrectMediaChanges(oldValues, newValues);
            }

            // Null tells callers there is nothing to replay.
            if (oldValues.Count == 0 && newValues.Count == 0)
            {
                return null;
            }

            VelbelioHistoryCommand result;
            // An empty old side means the row was created, and an empty new side means it was
            // deleted; anything else is an edit.
            if (oldValues.Count == 0)
            {
                result = new CommandCreateObject(manager, newValues, dataObject);
            }
            else if (newValues.Count == 0)
            {
                result = new CommandDeleteObject(manager, oldValues, NextDB.DbUndoManager, dataObject);
            }
            else
            {
                // The old values must be exactly {ResultSetIsReady, ID}: the count is 2 and both
                // keys must be present. ResultSetIsReady must also be false on both sides. Only
                // then does the change become an invalidation of that dynamic filter instead of a
                // plain edit.
                if (manager is IDbDynamicFilterManager dynamicFilterManager &&
                    oldValues.Count == 2 &&
                    oldValues.TryGetValue(
                        "ResultSetIsReady",
                        out object oldRsistObject) &&
                    oldRsistObject is bool oldRsist && !oldRsist &&
                    newValues.TryGetValue(
                        "ResultSetIsReady",
                        out object newRsistObject) &&
                    newRsistObject is bool newRsist && !newRsist &&
                    oldValues.TryGetValue("ID", out object dynamicFilterId))
                {
                    int id = dynamicFilterId.ToInt32();
                    result = new CommandInvalidateDynamicFilter(dynamicFilterManager, id, dataObject);
                }
                else
                {
                    result = new CommandEditObject(manager, oldValues, newValues, dataObject);
                }
            }

            // The command's Id is set only when the row has an ID key; otherwise it keeps its
            // default.
            if (dataObject.AsDictionary().ContainsKey("ID"))
            {
                result.Id = dataObject.Fields["ID"].ToInt32();
            }

            return result;
        }

        private static void CorrectMediaChanges(IDictionary<string, object> oldChanges, IDictionary<string, object> newChanges)
        {
            // For a created or deleted media row, the stored ModifiedTime number is converted to a
            // date. For an edit, ModifiedTime is dropped from both sides. Thumbnail is always
            // dropped.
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
            if (changes.TryGetValue(
                    "Persons",
                    out object personsColumnObject))
            {
                // A value that is not a string becomes null through "as". StringToEnumerableTuple
                // then throws inside its try block and returns an empty array.
                changes["Persons"] = StringToEnumerableTuple(personsColumnObject as string);
            }
        }

        /// <summary>
        /// Example: "[(1, 2),(3, 4)]" has its brackets trimmed, is split on ")," into "(1, 2" and
        /// "(3, 4)", and each part is trimmed to "1, 2" and "3, 4". Splitting on commas and parsing
        /// gives (1,2) and (3,4). Numbers after the second one in a group are ignored.
        /// </summary>
        public static IEnumerable<Tuple<long, long>> StringToEnumerableTuple(string value)
        {
            try
            {
                return value.Trim('[', ']')
                    .Split(new[] { ")," }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim(')', ' ', '('))
                    .Select(x => x.Split(',').Select(y => Convert.ToInt64(y)).ToList())
                    .Select(x => new Tuple<long, long>(x[0], x[1]))
                    .ToArray();
            }
            catch
            {
            }

            // Reached only when parsing threw, for example on null input, a non-numeric part or a
            // group with fewer than two numbers.
            return new Tuple<long, long>[0];
        }

        private static void RestoreModifyTimeIfExist(IDictionary<string, object> values)
        {
            if (values.ContainsKey("ModifiedTime"))
            {
                // The value is stored as a Unix epoch number and converted to a DateTime here.
                values["ModifiedTime"] = SQLiteDateTimeConverter.FromUnixEpochTime(values["ModifiedTime"].ToInt64());
            }
        }

        /// <summary>
        /// Walks the tree depth-first, yielding each macro before its children. For example, macro
        /// M with children A and macro N (holding B) yields M, A, N, B.
        /// </summary>
        private static IEnumerable<VELBELIOCommand> EnumerateCommands(VELBELIOCommand command)
        {
            if (command is MacroCommand macroCommand)
            {
                yield return macroCommand;

                foreach (var childCommand in macroCommand.Commands)
                {
                    foreach (var childMacroCommand in EnumerateCommands(childCommand))
                    {
                        yield return childMacroCommand;
                    }
                }
            }
            else
            {
                yield return command;
            }
        }

        private void SaveMacroCommand(MacroCommand command)
        {
            // Only unsaved root macros are written. Nested macros and macros that already have an
            // Id are skipped.
            if (command.Id != null ||
                command.Parent != null)
            {
                return;
            }

            // The Id returned by the provider is stored on the command, which turns later
            // SaveCommand calls for this macro into no-ops.
            var data = _macroCommandFields
                .Zip(command.ToValues(), (name, value) => new { name, value })
                .Where(nameValue => !"ID".Equals(nameValue.name))
                .ToDictionary(x => x.name, x => x.value);

            command.Id = ChangeMacroCommandProvider.CreateObjectWithData(data);
        }

        public IDataObject SaveCommand(VelbelioHistoryCommand historyCommand)
        {
            // Nothing is saved while CommandBoundary.IgnoreRequired is set, or when the parent is
            // not a history command.
            if (historyCommand.Parent?.IsHistoryCommand != true ||
                CommandBoundary.IgnoreRequired)
            {
                return null;
            }

            // The root of the parent chain must also be a history command, and so must the command
            // itself.
            var macroCommand = historyCommand.Parent?.RootCommand;
            if (macroCommand?.IsHistoryCommand != true || !historyCommand.IsHistoryCommand)
            {
                return null;
            }

            if (macroCommand.Id == null)
            {
                SaveCommand(macroCommand);
            }

            // Null values are dropped here, unlike macro saves, so those columns are absent from
            // the data passed to the provider.
            var data = _commandFields
                .Zip(historyCommand.ToValues(), (name, value) => new { name, value })
                .Where(c => c.value != null)
                .ToDictionary(x => x.name, x => x.value);

            // The final flag is true only for CommandImmediateEditObject and
            // CommandInvalidateDynamicFilter.
            return ChangeCommandProvider.CreateAndReturnObjectWithData(
                historyCommand.TableId,
                historyCommand.ObjectId,
                data,
                historyCommand is CommandImmediateEditObject ||
                historyCommand is CommandInvalidateDynamicFilter);
        }

        public void UpdateCommand(MacroCommand macroCommand)
        {
            // Only saved history macros are updated, and nothing is updated while
            // CommandBoundary.IgnoreRequired is set.
            if (macroCommand?.Id == null ||
                !macroCommand.IsHistoryCommand ||
                CommandBoundary.IgnoreRequired)
            {
                return;
            }

            var dataObject = ChangeMacroCommandProvider.GetObject(macroCommand.Id.Value);
            if (dataObject == null)
            {
                // A saved Id with no matching row throws rather than creating the row again.
                throw new Exception("Data object not found!");
            }

            // Every field except ID is overwritten, nulls included, and the row is then saved
            // once.
            var values = _macroCommandFields
                .Zip(macroCommand.ToValues(), (name, value) => new { name, value })
                .Where(nameValue => !"ID".Equals(nameValue.name));

            foreach (var nameValue in values)
            {
                dataObject.Fields[nameValue.name] = nameValue.value;
            }

            dataObject.Save();
        }

        private void CleanUpDeleted(CancellationToken token, PauseToken pauseToken)
        {
            // Runs on the thread pool. Passing the token to Task.Run also stops the task from
            // starting if cancellation came first.
            Task.Run(
                async () =>
                {
                    try
                    {
                        // Each batch is preceded by a delay, a wait while paused and a
                        // cancellation check.
                        await Task.Delay(1000, token);
                        await pauseToken.WaitWhilePausedAsync(token);
                        token.ThrowIfCancellationRequested();

                        // The loop runs while either call reports that it did work. Because ||
                        // short-circuits, RemoveDeleted runs only in passes where DeleteEmpty
                        // returns false.
                        while (ChangeMacroCommandProvider.DeleteEmpty(10, null, token) ||
                           ChangeCommandProvider.RemoveDeleted(100, token))
                        {
                            await Task.Delay(100, token);
                            await pauseToken.WaitWhilePausedAsync(token);
                            token.ThrowIfCancellationRequested();
                        }
                    }
                    catch (OperationCanceledException)
                    { // just get out
                    }
                    catch (Exception err)
                    {
                        HandleException(err);
                    }
                },
                token);
        }

        public void ReduceChangeLogSize(
            long changeLogSize,
            IProgress<double> progressCallback,
            CancellationToken token)
        {
            // Runs synchronously on the caller's thread in this order: mark macros as deleted,
            // remove deleted child rows, then delete empty macros while reporting progress.
            ChangeMacroCommandProvider.SetDeletedMultipleFromFirst(changeLogSize);
            ChangeCommandProvider.RemoveDeleted(ct: token);
            ChangeMacroCommandProvider.DeleteEmpty(
                progressCallback: progressCallback,
                ct: token);
        }

        public bool SuspendCleaner
        {
            get => _pts.IsPaused;

            set => _pts.IsPaused = value;
        }

        protected static bool NeedToIgnoreCommandOnUnroll(VelbelioHistoryCommand command)
        {
            // True for commands on the change-log table, which GetUnrollCommand replaces with
            // stubs.
            return command.TableId == (int)NextDbUtil.TableID.ChangeLog;
        }

        public long MacroCommandCount => ChangeMacroCommandProvider.GetCount();

        public void Dispose()
        {
            // Passes the current flag, so a second call skips the cancellation.
            Dispose(_disposed);
        }

        private void Dispose(bool disposed)
        {
            if (!disposed)
            {
                // Cancelling ends the cleaner at its next delay or pause wait. Both sources are
                // then set to null, so SuspendCleaner cannot be used afterwards.
                _cts.Cancel();
                _cts = null;
                _pts = null;
            }

            _disposed = true;
        }
    }
}
