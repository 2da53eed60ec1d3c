namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>State of a search-service match for a person.</summary>
    public enum SearchServiceMatchStatusType
    {
        None = 0,
        Ignored = 1,
        Accepted = 2
    }
}
