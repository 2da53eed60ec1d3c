namespace TaldaTor.Shared
{
    /// <summary>Display options of a person's name (FORMAT_PERSON_NAME).</summary>
    public class PersonFormatInfo : FormatInfo
    {
        public static PersonFormatInfo Default { get; } = new PersonFormatInfo();
    }
}
