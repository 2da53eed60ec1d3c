namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Which unlinked sources to list, passed through to the source provider.</summary>
    public enum SourceListFilterType
    {
    }
}
