namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// A command that is numbered (from 1) in the order it was added to its root macro command.
    /// </summary>
    public interface IOrderNumberHistoryCommand
    {
        int OrderNumber { get; set; }

        string Title { get; set; }
    }
}
