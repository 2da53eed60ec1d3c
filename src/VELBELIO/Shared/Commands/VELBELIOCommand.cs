namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Base of every undoable command: Execute runs DoExecute, Unexecute runs DoUnexecute.
    /// </summary>
    public abstract class VELBELIOCommand
    {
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
            DoExecute();
        }

        public void Unexecute()
        {
            DoUnexecute();
        }

        protected abstract void DoExecute();

        protected abstract void DoUnexecute();
    }
}
