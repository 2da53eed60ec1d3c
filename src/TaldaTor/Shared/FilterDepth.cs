namespace TaldaTor.Shared
{
    /// <summary>None looks at preferred facts only; All also looks at alternate facts.</summary>
    public enum FilterDepth
    {
        None = 0,
        All = 1
    }
}
