using System;
using System.Collections.Generic;
using System.Threading;

namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Undo and redo stacks of macro commands.
    /// </summary>
    public class CommandManager
    {
        private static CommandManager _current;
        private static int _executing;

        private readonly Stack<MacroCommand> _undo = new Stack<MacroCommand>();
        private readonly Stack<MacroCommand> _redo = new Stack<MacroCommand>();

        /// <summary>
        /// The application's undo manager; one is made on first use when none was set.
        /// </summary>
        public static CommandManager Current
        {
            get => _current ?? (_current = new CommandManager());
            set => _current = value;
        }

        /// <summary>
        /// True while an undo or redo runs; data managers skip triggers then, as the macro holds the
        /// edits its triggers made. Not while a rollback runs: the change log rebuilt it without them.
        /// </summary>
        public static bool Executing => Volatile.Read(ref _executing) > 0;

        /// <summary>
        /// Raised after a command ran, was undone or redone, with the events it asks for.
        /// </summary>
        public event Action<VELBELIOCommand, EventsToFire> EventsFired;

        public bool CanUndo => _undo.Count > 0;

        /// <summary>
        /// Adds the command to the open boundary (or a new one) and runs it. A command that throws
        /// is taken out again.
        /// </summary>
        public void Execute(VELBELIOCommand command)
        {
            using (var boundary = new CommandBoundary((command as IOrderNumberHistoryCommand)?.Title ?? (command as MacroCommand)?.Title, this))
            {
                boundary.Add(command);
                try
                {
                    command.Execute();
                }
                catch
                {
                    boundary.MacroCommand.Commands.Remove(command);
                    throw;
                }
            }

            Fire(command, command.EventsToFireAfterExecute);
        }

        /// <summary>
        /// Puts a finished macro command on the undo stack and clears the redo stack.
        /// </summary>
        public void Push(MacroCommand command)
        {
            _undo.Push(command);
            _redo.Clear();
        }

        public bool Undo()
        {
            if (_undo.Count == 0)
            {
                return false;
            }

            var command = _undo.Pop();
            Replay(command, command.Unexecute);
            _redo.Push(command);
            Fire(command, command.EventsToFireAfterUnexecute);
            return true;
        }

        public bool Redo()
        {
            if (_redo.Count == 0)
            {
                return false;
            }

            var command = _redo.Pop();
            Replay(command, command.Execute);
            _undo.Push(command);
            Fire(command, command.EventsToFireAfterExecute);
            return true;
        }

        public void Clear()
        {
            _undo.Clear();
            _redo.Clear();
        }

        private static void Replay(MacroCommand command, Action action)
        {
            int executing = command.Type == CommandOperationType.Rollback ? 0 : 1;
            Interlocked.Add(ref _executing, executing);
            try
            {
                action();
            }
            finally
            {
                Interlocked.Add(ref _executing, -executing);
            }
        }

        private void Fire(VELBELIOCommand command, EventsToFire events)
        {
            if (events != EventsToFire.None)
            {
                EventsFired?.Invoke(command, events);
            }
        }
    }
}
