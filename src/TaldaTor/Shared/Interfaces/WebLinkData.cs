namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Web link data exchanged with the host.</summary>
    public class WebLinkData
    {
        public string Name { get; set; }

        public string URL { get; set; }
    }
}
