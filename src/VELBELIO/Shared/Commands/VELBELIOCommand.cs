using System;

namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Base of every undoable command: Execute runs DoExecute, Unexecute runs DoUnexecute.
    /// </summary>
    public abstract class VELBELIOCommand
    {
        [ThreadStatic]
        private static int _running;

        /// <summary>
        /// True while a command runs or is undone on the calling thread: the data changes it makes
        /// belong to that command and are not recorded as commands of their own.
        /// </summary>
        public static bool Running => _running > 0;

        /// <summary>
        /// Id of the change log row of this command, null while it has none.
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// The macro command this command was added to, null for a root command.
        /// </summary>
        public MacroCommand Parent { get; internal set; }

        public virtual bool HasTableId => false;

        public virtual int TableId => 0;

        public virtual EventsToFire EventsToFireAfterExecute => EventsToFire.All;

        public virtual EventsToFire EventsToFireAfterUnexecute => EventsToFire.All;

        public void Execute()
        {
            _running++;
            try
            {
                DoExecute();
            }
            finally
            {
                _running--;
            }
        }

        public void Unexecute()
        {
            _running++;
            try
            {
                DoUnexecute();
            }
            finally
            {
                _running--;
            }
        }

        protected abstract void DoExecute();

        protected abstract void DoUnexecute();
    }
}
