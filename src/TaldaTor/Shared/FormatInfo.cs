namespace TaldaTor.Shared
{
    /// <summary>Base of the display options handed to the formatting SQL functions.</summary>
    public class FormatInfo
    {
    }
}
