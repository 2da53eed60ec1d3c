namespace TaldaTor.Shared
{
    /// <summary>Display options of a citation.</summary>
    public class TemplatizedCitationFormatInfo : FormatInfo
    {
        public static TemplatizedCitationFormatInfo Default { get; } = new TemplatizedCitationFormatInfo();
    }
}
