namespace TaldaTor.Shared
{
    /// <summary>Named by using-aliases of some record files; no members are used.</summary>
    public static class Optr
    {
    }
}
