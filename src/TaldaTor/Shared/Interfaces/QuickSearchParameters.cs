namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Options of the quick duplicate search, passed through to the person provider.</summary>
    public class QuickSearchParameters
    {
    }
}
