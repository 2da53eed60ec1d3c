namespace TaldaTor.Shared
{
    /// <summary>Name reading service held by the searchable person list (no members used).</summary>
    public class NameAuthority
    {
    }
}
