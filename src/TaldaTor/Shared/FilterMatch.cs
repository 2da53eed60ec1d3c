namespace TaldaTor.Shared
{
    /// <summary>Whether all or any of the searched words must match; Any and AnyMatch are the same.</summary>
    public enum FilterMatch
    {
        All = 0,
        Any = 1,
        AnyMatch = Any
    }
}
