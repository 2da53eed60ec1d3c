namespace VELBELIO.Data.DF.DataObjects
{
    /// <summary>
    /// Marker for the journal manager.
    /// </summary>
    public interface IDbJournalManager
    {
    }
}
