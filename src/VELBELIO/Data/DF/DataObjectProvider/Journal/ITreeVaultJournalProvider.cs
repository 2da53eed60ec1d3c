namespace VELBELIO.Data.DF.DataObjectProvider.Journal
{
    /// <summary>Provider of the journal kept for the online tree copy.</summary>
    public interface ITreeVaultJournalProvider
    {
    }
}
