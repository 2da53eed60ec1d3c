namespace TaldaTor.Shared
{
    /// <summary>Sex as stored (as its number) in Person.Sex; the same numbers as Interfaces.Sex.</summary>
    public enum PersonSex
    {
        SexMale = 0,
        SexFemale = 1,
        SexUnknown = 2
    }
}
