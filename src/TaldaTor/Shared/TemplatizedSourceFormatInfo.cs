namespace TaldaTor.Shared
{
    /// <summary>Display options of a master source title (FORMAT_SOURCE_TITLE).</summary>
    public class TemplatizedSourceFormatInfo : FormatInfo
    {
        public static TemplatizedSourceFormatInfo Default { get; } = new TemplatizedSourceFormatInfo();
    }
}
