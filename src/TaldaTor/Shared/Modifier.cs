namespace TaldaTor.Shared
{
    /// <summary>
    /// Qualifier of a calendar date. The number is stored (low 3 bits of an encoded SDN date and
    /// the *DateModifier* columns).
    /// </summary>
    public enum Modifier
    {
        None = 0,
        About = 1,
        Estimated = 2,
        Calculated = 3,
        Before = 4,
        After = 5
    }
}
