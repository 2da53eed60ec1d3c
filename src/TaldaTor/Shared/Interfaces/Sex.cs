namespace TaldaTor.Shared.Interfaces
{
    /// <summary>
    /// Sex of a person. The number is what sex facts and Person.Sex store ("0" male, "1" female,
    /// anything else unknown); U, Undefined and Unknown are the same value.
    /// </summary>
    public enum Sex
    {
        Male = 0,
        Female = 1,
        Unknown = 2,
        U = Unknown,
        Undefined = Unknown
    }
}
