namespace VELBELIO.Support
{
    /// <summary>Target of the SQL generator's "using static"; none of its members is used here.</summary>
    public static class Statics
    {
    }
}
