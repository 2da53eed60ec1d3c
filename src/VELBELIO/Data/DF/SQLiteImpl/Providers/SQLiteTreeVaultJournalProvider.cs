using VELBELIO.Data.DF.DataObjectProvider.Journal;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// The online-copy journal of the tree file. ITreeVaultJournalProvider declares no members and
    /// nothing in the library reads or writes it, so it keeps no table.
    /// </summary>
    public class SQLiteTreeVaultJournalProvider : ITreeVaultJournalProvider
    {
    }
}
