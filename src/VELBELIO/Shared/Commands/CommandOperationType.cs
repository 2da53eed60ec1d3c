namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Kind of a macro command; stored as int in the change log.
    /// </summary>
    public enum CommandOperationType
    {
        NextDbOperation = 0,
        Rollback = 1
    }
}
