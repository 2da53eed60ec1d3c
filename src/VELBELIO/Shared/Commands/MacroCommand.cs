using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// A command made of child commands: executing runs them in order, undoing runs them backwards.
    /// </summary>
    public class MacroCommand : VELBELIOCommand
    {
        private readonly List<VELBELIOCommand> _commands = new List<VELBELIOCommand>();
        private int _lastOrderNumber;

        public MacroCommand(string name) : this(name, true)
        {
        }

        public MacroCommand(string name, bool isHistoryCommand)
        {
            Title = name;
            IsHistoryCommand = isHistoryCommand;
            CreateDate = DateTimeProvider.Instance.CurrentUTC;
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public DateTime CreateDate { get; set; }

        public bool IsHidden { get; set; }

        public CommandOwner? Owner { get; set; }

        public int? OwnerId { get; set; }

        public CommandOperationType? Type { get; set; }

        /// <summary>
        /// Whether the commands of this macro are written to the change log.
        /// </summary>
        public bool IsHistoryCommand { get; set; }

        public IList<VELBELIOCommand> Commands => _commands;

        /// <summary>
        /// Number of micro (non-macro) commands, counted through nested macro commands.
        /// </summary>
        public int CommandCount => _commands.Sum(c => c is MacroCommand macro ? macro.CommandCount : 1);

        /// <summary>
        /// The outermost macro command this one belongs to (itself when it has no parent).
        /// </summary>
        public MacroCommand RootCommand => Parent?.RootCommand ?? this;

        public override EventsToFire EventsToFireAfterExecute =>
            _commands.Aggregate(EventsToFire.None, (events, c) => events | c.EventsToFireAfterExecute);

        public override EventsToFire EventsToFireAfterUnexecute =>
            _commands.Aggregate(EventsToFire.None, (events, c) => events | c.EventsToFireAfterUnexecute);

        /// <summary>
        /// Appends a command; a history command gets the next order number of the root macro.
        /// </summary>
        public virtual void Add(VELBELIOCommand command)
        {
            command.Parent = this;
            if (command is IOrderNumberHistoryCommand numbered)
            {
                numbered.OrderNumber = ++RootCommand._lastOrderNumber;
            }

            _commands.Add(command);
        }

        /// <summary>
        /// Values in the change log field order: ID, Title, Description, Date, IsHidden, Owner,
        /// OwnerId, Type, Deleted.
        /// </summary>
        public IEnumerable<object> ToValues()
        {
            yield return Id;
            yield return Title;
            yield return Description;
            yield return CreateDate;
            yield return IsHidden;
            yield return (int?)Owner;
            yield return OwnerId;
            yield return (int?)Type;
            yield return false;
        }

        protected override void DoExecute()
        {
            foreach (var command in _commands.ToList())
            {
                command.Execute();
            }
        }

        protected override void DoUnexecute()
        {
            for (var i = _commands.Count - 1; i >= 0; i--)
            {
                _commands[i].Unexecute();
            }
        }

        /// <summary>
        /// Runs the micro commands in order, calling onStep after each. A failing command goes to
        /// onError and the run goes on; without onError the exception is thrown.
        /// </summary>
        public void Execute(CancellationToken ct, Action onStep, Action<VELBELIOCommand, Exception> onError)
        {
            Run(_commands.ToList(), true, ct, onStep, onError);
        }

        /// <summary>
        /// Undoes the micro commands in reverse order, with the same callbacks as Execute.
        /// </summary>
        public void Unexecute(CancellationToken ct, Action onStep, Action<VELBELIOCommand, Exception> onError)
        {
            Run(Enumerable.Reverse(_commands).ToList(), false, ct, onStep, onError);
        }

        private static void Run(IEnumerable<VELBELIOCommand> commands, bool execute, CancellationToken ct,
            Action onStep, Action<VELBELIOCommand, Exception> onError)
        {
            foreach (var command in commands)
            {
                ct.ThrowIfCancellationRequested();
                if (command is MacroCommand macro)
                {
                    if (execute)
                    {
                        macro.Execute(ct, onStep, onError);
                    }
                    else
                    {
                        macro.Unexecute(ct, onStep, onError);
                    }

                    continue;
                }

                try
                {
                    if (execute)
                    {
                        command.Execute();
                    }
                    else
                    {
                        command.Unexecute();
                    }
                }
                catch (Exception ex) when (onError != null && !(ex is OperationCanceledException))
                {
                    onError(command, ex);
                }

                onStep?.Invoke();
            }
        }
    }
}
