namespace VELBELIO.Data.NextDB
{
    /// <summary>Link table IDs compared with a command's TableId (same numbers as NextDbUtil.TableID).</summary>
    public enum NextDBTable
    {
        Person = 5,
        Setting = 8,
        SourceCitation = 16,
        DynamicFilter = 33
    }
}
