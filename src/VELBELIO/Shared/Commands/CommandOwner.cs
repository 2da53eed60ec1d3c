namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Who made a macro command; stored as int in the change log.
    /// </summary>
    public enum CommandOwner
    {
        Global = 0,
        VELBELIO_project = 1
    }
}
