/*
 * Rolls back a set of recorded macro commands by undoing them newest first, and can redo the
 * rollback by re-executing them in recorded order. Their command counts sum into
 * MicroCommandCount, which scales the progress reports. Work runs inside the progress service when
 * one is given, and cancellation is checked before each child. A false return from the service
 * becomes OperationCanceledException. With ignoreErrors, a failing history command still has its
 * log entry removed or restored, and each undone child is deleted from the change log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    public class UnrollMacroCommand : MacroCommand
    {
        private bool _executing;
        private IDbChangeLogManager _dbChangeLogManager;
        private IRunWithProgressService _runService;
        /// <summary>
        /// Children undone so far, in undo order; the redo pass replays them reversed and then
        /// clears the list. Whether the list exists yet picks the progress title.
        /// </summary>
        private readonly Lazy<List<VELBELIOCommand>> _executed = new Lazy<List<VELBELIOCommand>>();

        private readonly bool _ignoreErrors;
        private int MicroCommandCount { get; set; }

        public UnrollMacroCommand(string name, IDbChangeLogManager dbChangeLogManager, IRunWithProgressService runService, bool ignoreErrors) : base(name, false)
        {
            _dbChangeLogManager = dbChangeLogManager;
            _runService = runService;
            _ignoreErrors = ignoreErrors;
        }

        private void DoExcecuteInternal(IRunWithProgressContext context)
        {
            CancellationToken cancellationToken = context?.CancellationToken ?? CancellationToken.None;
            IProgress<double> progressCallback = context?.Progress;

            var commands = Commands.AsEnumerable().Reverse().ToList();
            Action<VELBELIOCommand, Exception> errorHandler = _ignoreErrors ? (cmd, ex) =>
            {
                if (cmd is VelbelioHistoryCommand historyCommand)
                {
                    historyCommand.OnUnexcuted();
                }
            } : (Action<VELBELIOCommand, Exception>)null;

            // Progress is step over the total of micro commands: children of 3 and 5 commands give
            // 8 steps, so each callback adds 0.125. Math.Max keeps the divisor at 1 when the count
            // is 0.
            var maxStepCount = Math.Max(1, MicroCommandCount);
            var step = 0;
            foreach (var cmd in commands)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The direct cast relies on Add in this class admitting only macros.
                var childMacroCommand = (MacroCommand)cmd;
                childMacroCommand.Unexecute(cancellationToken, () => { progressCallback?.Report((double)++step / maxStepCount); }, errorHandler);

                _executed.Value.Add(cmd);

                if (_ignoreErrors)
                {
                    _dbChangeLogManager?.DeleteCommand(childMacroCommand);
                }
            }
        }

        protected override void DoExecute()
        {
            _executing = true;
            try
            {
                if (_runService is object)
                {
                    if (!_runService.RunWithProgress(DoExcecuteInternal, _executed.IsValueCreated ? GlobalStrings.RedoingRollBackChanges : GlobalStrings.UnrollingChanges, !_executed.IsValueCreated))
                    {
                        throw new OperationCanceledException();
                    }
                }
                else
                {
                    DoExcecuteInternal(null);
                }
            }
            catch (OperationCanceledException)
            {
                // If no list exists yet, it is created empty here before the cancellation is
                // rethrown.
                if (_executed.IsValueCreated == false)
                {
                    _executed.Value.Clear();
                }
                throw;
            }
            finally
            {
                _executing = false;
            }
        }

        public override void Add(VELBELIOCommand cmd)
        {
            // Macros offered while execute or undo is running are ignored, as is any non-macro
            // command.
            if (!_executing && cmd is MacroCommand macroCommand)
            {
                MicroCommandCount += macroCommand.CommandCount;
                base.Add(macroCommand);
            }
        }

        private void DoUnexecuteInternal(IRunWithProgressContext context)
        {
            CancellationToken cancellationToken = context?.CancellationToken ?? CancellationToken.None;
            IProgress<double> progressCallback = context?.Progress;

            // Reversing the undo order restores the children's recorded order for the redo.
            var executed = new List<VELBELIOCommand>(_executed.Value.AsEnumerable().Reverse());
            var maxStepCount = Math.Max(1, MicroCommandCount);
            var step = 0;

            Action<VELBELIOCommand, Exception> errorHandler = _ignoreErrors ? (cmd, ex) =>
            {
                if (cmd is VelbelioHistoryCommand historyCommand)
                {
                    historyCommand.OnExecuted();
                }
            } : (Action<VELBELIOCommand, Exception>)null;
            foreach (var cmd in executed)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ((MacroCommand)cmd).Execute(cancellationToken, () => { progressCallback?.Report((double)++step / maxStepCount); }, errorHandler);
            }
            // Clearing after a full pass means a later execute starts from an empty list; a
            // cancelled pass throws before this line and keeps the list.
            _executed.Value.Clear();
        }

        protected override void DoUnexecute()
        {
            _executing = true;
            try
            {
                if (_runService is object)
                {
                    if (!_runService.RunWithProgress(DoUnexecuteInternal, GlobalStrings.UndoingRollBackChanges, false))
                    {
                        throw new OperationCanceledException();
                    }
                }
                else
                {
                    DoUnexecuteInternal(null);
                }
            }
            finally
            {
                _executing = false;
            }

        }
    }
}
