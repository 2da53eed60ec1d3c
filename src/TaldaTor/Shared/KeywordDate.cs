namespace TaldaTor.Shared
{
    /// <summary>A date given by a keyword (no calendar day).</summary>
    public class KeywordDate : Date
    {
        public KeywordDate(DateKeyword keyword)
        {
            Keyword = keyword;
        }

        public DateKeyword Keyword { get; }

        public override string ToString(DateFormatInfo format)
        {
            return (format ?? DateFormatInfo.Default).GetKeywordText(Keyword);
        }
    }
}
