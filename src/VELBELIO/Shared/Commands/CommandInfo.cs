namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Title and description of one logged command.
    /// </summary>
    public class CommandInfo
    {
        public CommandInfo(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; }

        public string Description { get; }
    }
}
