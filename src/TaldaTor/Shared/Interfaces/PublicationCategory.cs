namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Publication category (Publication.Category).</summary>
    public enum PublicationCategory
    {
    }
}
