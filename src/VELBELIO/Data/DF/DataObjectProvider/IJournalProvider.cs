namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the change journal of a tree file.</summary>
    public interface IJournalProvider
    {
    }
}
