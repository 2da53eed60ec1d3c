/*
 * Undoes a set of recorded macro commands as one command and can apply them again, optionally
 * under a progress service. Execute runs Unexecute on the nested macros in reverse order and
 * records each finished one in _executed. Unexecute runs Execute on the recorded macros in reverse
 * of that record, which restores their original order, then empties the record. While either
 * direction runs, _executing makes Add ignore incoming commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    public class UnrollMacroCommand : MacroCommand
    {
        private bool _executing;
        private IRunWithProgressService _runService;

        /// <summary>
        /// Whether this list has been created separates a first run from a later one, and DoExecute
        /// picks its progress title from that.
        /// </summary>
        private readonly Lazy<List<VELBELIOCommand>> _executed = new Lazy<List<VELBELIOCommand>>();

        public UnrollMacroCommand(string name, IDbChangeLogManager dbChangeLogManager, IRunWithProgressService runService) : base(name, false)
        {
            _runService = runService;
        }

        private int MicroCommandCount { get; set; }


        private void DoExcecuteInternal(IRunWithProgressContext context)
        {
            var ct = context?.CancellationToken ?? default;
            var progressCallback = context?.Progress;
            var reverse = Commands.AsEnumerable().Reverse().ToList();
            // Math.Max keeps the divisor at least one, so an empty set never divides by zero. For
            // example, nested macros of 3 and 2 commands give 5, and the second micro step reports
            // 0.4.
            var maxStepCount = Math.Max(1, MicroCommandCount);
            int step = 0;

            foreach (var cmd in reverse)
            {
                // Checked between nested macros. With no context the token is default and never
                // cancels.
                ct.ThrowIfCancellationRequested();
                ((MacroCommand)cmd).Unexecute(ct, () => progressCallback?.Report(++step / (double)maxStepCount));
                _executed.Value.Add(cmd);
            }
        }

        protected override void DoExecute()
        {
            _executing = true;
            try
            {
                if (_runService != null)
                {
                    // A false return from the progress service is treated as a cancellation.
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
                //rerun everything
                if (!_executed.IsValueCreated)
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
            // Commands added while unrolling or re-applying are dropped, and so is anything that
            // is not a MacroCommand. CommandCount is summed to size the progress range.
            if (!_executing)
            {
                var macroCmd = cmd as MacroCommand;
                if (macroCmd != null)
                {
                    MicroCommandCount += macroCmd.CommandCount;
                    base.Add(macroCmd);
                }
            }
        }

        private void DoUnexecuteInternal(IRunWithProgressContext context)
        {
            var ct = context?.CancellationToken ?? default;
            var progressCallback = context?.Progress;
            var reverse = new List<VELBELIOCommand>(((IEnumerable<VELBELIOCommand>)_executed.Value).Reverse());
            var maxStepCount = Math.Max(1, MicroCommandCount);
            int step = 0;
            foreach (var cmd in reverse)
            {
                ct.ThrowIfCancellationRequested();
                ((MacroCommand)cmd).Execute(ct, () => progressCallback?.Report(++step / (double)maxStepCount));
            }
            // Reached only after every recorded macro has run again. A cancellation throws before
            // this line and leaves the list in place.
            _executed.Value.Clear();
        }

        protected override void DoUnexecute()
        {
            _executing = true;
            try
            {
                if (_runService != null)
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
