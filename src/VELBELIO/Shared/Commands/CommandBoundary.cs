using System;

namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Scope that collects the commands added inside it into one macro command, pushed on the
    /// manager's undo stack when disposed. A boundary opened inside another one joins it, unless it
    /// brings its own root command or is not undoable. A cancelled boundary is dropped; a cancelled
    /// joined boundary drops only the commands added since it opened.
    /// </summary>
    public class CommandBoundary : ICommandBoundary
    {
        [ThreadStatic]
        private static CommandBoundary _current;

        private readonly CommandBoundary _outer;
        private readonly CommandManager _manager;
        private readonly bool _joined;
        private readonly bool _isUndoable;
        private readonly bool _ignoreRequired;
        private readonly int _firstCommand;
        private bool _cancelled;
        private bool _disposed;

        public CommandBoundary(string title, CommandManager manager)
            : this(title, manager, false, true, false)
        {
        }

        /// <param name="title">Title of the macro command.</param>
        /// <param name="manager">Undo manager that receives the macro command.</param>
        /// <param name="isHidden">Marks the macro command hidden in the change log.</param>
        /// <param name="isUndoable">False keeps the commands out of the undo stack and the change log.</param>
        /// <param name="ignoreRequired">While open, nothing is written to the change log.</param>
        public CommandBoundary(string title, CommandManager manager, bool isHidden, bool isUndoable, bool ignoreRequired,
            CommandOwner owner = CommandOwner.Global, int? ownerId = null,
            CommandOperationType operationType = CommandOperationType.NextDbOperation, MacroCommand rootCommand = null)
        {
            _outer = _current;
            _manager = manager;
            _isUndoable = isUndoable;
            _ignoreRequired = ignoreRequired;
            _joined = _outer != null && rootCommand == null && isUndoable;
            if (_joined)
            {
                MacroCommand = _outer.MacroCommand;
                _firstCommand = MacroCommand.Commands.Count;
            }
            else
            {
                MacroCommand = rootCommand ?? new MacroCommand(title, isUndoable);
                MacroCommand.IsHidden = isHidden;
                MacroCommand.Owner = owner;
                MacroCommand.OwnerId = ownerId;
                MacroCommand.Type = operationType;
            }

            _current = this;
        }

        /// <summary>
        /// Innermost open boundary of the calling thread, or null.
        /// </summary>
        public static CommandBoundary Current => _current;

        /// <summary>
        /// True while an open boundary of the calling thread asks not to write the change log.
        /// </summary>
        public static bool IgnoreRequired
        {
            get
            {
                for (var boundary = _current; boundary != null; boundary = boundary._outer)
                {
                    if (boundary._ignoreRequired)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The macro command that collects this boundary's commands.
        /// </summary>
        public MacroCommand MacroCommand { get; }

        /// <summary>
        /// True while the command manager replays an undo or redo.
        /// </summary>
        public bool Executing => CommandManager.Executing;

        /// <summary>
        /// Records a command (already run or about to run) in this boundary's macro command.
        /// </summary>
        public void Add(VELBELIOCommand command)
        {
            MacroCommand.Add(command);
        }

        /// <summary>
        /// Drops the boundary: nothing is pushed on the undo stack. A joined boundary takes the
        /// commands added since it opened out of the macro command it shares. No effect once disposed.
        /// </summary>
        public void Cancel()
        {
            if (_disposed)
            {
                return;
            }

            _cancelled = true;
            if (_joined)
            {
                for (int i = MacroCommand.Commands.Count - 1; i >= _firstCommand; i--)
                {
                    MacroCommand.Commands.RemoveAt(i);
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_current == this)
            {
                _current = _outer;
            }

            if (_joined || _cancelled || !_isUndoable || MacroCommand.Commands.Count == 0)
            {
                return;
            }

            if (_outer != null)
            {
                _outer.Add(MacroCommand);
            }
            else
            {
                _manager?.Push(MacroCommand);
            }
        }
    }
}
