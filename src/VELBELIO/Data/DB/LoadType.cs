namespace VELBELIO.Data.DB
{
    /// <summary>
    /// When a column's value is loaded. The metadata files use several spellings for one mode; they are aliases.
    /// </summary>
    public enum LoadType
    {
        Default = 0,
        Eager = 1,
        Lazy = 2,
        None = 3,

        Auto = Default,

        EAGER = Eager,
        Full = Eager,
        Load = Eager,

        LazyLoad = Lazy,
        Deferred = Lazy
    }
}
