using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    /// <summary>
    /// Turns the inserts, saves and removals a data manager makes inside an open command boundary
    /// into commands of that boundary (create, edit, delete), each logged with the title and
    /// description of the manager's history builder (CreateBuilderForManager when the manager has
    /// none). Nothing is recorded outside a boundary, while CommandManager.Executing (undo, redo,
    /// unroll), while a command itself runs, or during an import.
    /// </summary>
    internal static class HistoryCommandRecorder
    {
        private static readonly MethodInfo CreateBuilderMethod =
            typeof(IVelbelioHistoryCommandDescBuilderFactory).GetMethod(nameof(IVelbelioHistoryCommandDescBuilderFactory.CreateBuilderForManager));

        private static readonly ConditionalWeakTable<IDbDataManager, IVelbelioHistoryCommandDescBuilder> Builders =
            new ConditionalWeakTable<IDbDataManager, IVelbelioHistoryCommandDescBuilder>();

        /// <summary>Whether a change the manager makes now becomes a command.</summary>
        public static bool IsRecording(IDbDataManager manager)
        {
            return CommandBoundary.Current != null && !CommandManager.Executing && !VELBELIOCommand.Running &&
                manager.ObjectMetaData?.Table != null && !manager.Importing;
        }

        public static void Inserted(IDbDataManager manager, IDbDataObject record, IVelbelioHistoryCommandDescBuilder builder)
        {
            if (!(record is NextDbRecord nextDbRecord) || !IsRecording(manager))
            {
                return;
            }

            IDictionary<string, object> values = nextDbRecord.AsDictionary();
            var command = new CommandCreateObject(manager, new Dictionary<string, object>(values));
            Record(command, BuilderFor(manager, builder)?.GetDescriptionForAdd(record, null, values));
        }

        /// <summary>The record's values before a removal, null when the removal is not recorded.</summary>
        public static IDictionary<string, object> BeforeRemove(IDbDataManager manager, IDbDataObject record)
        {
            return record is NextDbRecord nextDbRecord && IsRecording(manager) ? nextDbRecord.AsDictionary() : null;
        }

        /// <summary>Records a removal; the values taken by BeforeRemove are kept for undo.</summary>
        public static void Removed(IDbDataManager manager, IDbDataObject record, IDictionary<string, object> valuesBefore,
            IVelbelioHistoryCommandDescBuilder builder)
        {
            if (valuesBefore == null || !IsRecording(manager))
            {
                return;
            }

            var command = new CommandDeleteObject(manager, valuesBefore, manager.NextDB.DbUndoManager);
            Record(command, BuilderFor(manager, builder)?.GetDescriptionForDelete(record, null, valuesBefore));
        }

        /// <summary>Records a save as an edit of the fields that changed; a save that changed nothing is left out.</summary>
        public static void Saved(IDbDataManager manager, IDbDataObject record, IDictionary<string, object> valuesBefore,
            IDictionary<string, object> valuesAfter, IVelbelioHistoryCommandDescBuilder builder)
        {
            if (valuesBefore == null || valuesAfter == null || !IsRecording(manager))
            {
                return;
            }

            var command = new CommandEditObject(manager, valuesBefore, valuesAfter);
            if (command.HasChanges)
            {
                Record(command, BuilderFor(manager, builder)?.GetDescriptionForEdit(record, null, null, valuesBefore, valuesAfter));
            }
        }

        /// <summary>
        /// Adds the command to the open boundary and writes its change log row. A root macro command
        /// not yet logged takes its missing title and description from its first command.
        /// </summary>
        private static void Record(VelbelioHistoryCommand command, IVelbelioHistoryCommandDesc description)
        {
            command.Title = description?.Title;
            command.Description = description?.Description;
            CommandBoundary.Current.Add(command);
            if (command.Parent == null)
            {
                return;
            }

            MacroCommand root = command.Parent.RootCommand;
            if (root.Id == null && command.IsHistoryCommand)
            {
                if (string.IsNullOrEmpty(root.Title))
                {
                    root.Title = command.Title;
                }
                if (root.Description == null)
                {
                    root.Description = command.Description;
                }
            }
            command.GenerateChangeLog();
        }

        private static IVelbelioHistoryCommandDescBuilder BuilderFor(IDbDataManager manager, IVelbelioHistoryCommandDescBuilder own)
        {
            if (own != null || !(manager.NextDB is IVelbelioHistoryCommandDescBuilderFactory factory))
            {
                return own;
            }

            return Builders.GetValue(manager, m =>
                (IVelbelioHistoryCommandDescBuilder)CreateBuilderMethod.MakeGenericMethod(m.GetType()).Invoke(factory, null));
        }
    }
}
