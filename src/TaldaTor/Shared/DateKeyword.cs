namespace TaldaTor.Shared
{
    /// <summary>
    /// Dates given by a word rather than a calendar day. The number is stored in the encoded text.
    /// </summary>
    public enum DateKeyword
    {
        BeforeCurrentCalendar = 1
    }
}
