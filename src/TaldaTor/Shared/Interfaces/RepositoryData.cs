namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Repository data exchanged with the host.</summary>
    public class RepositoryData
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }
    }
}
