using VELBELIO.Data.DF.DataObjectProvider.Journal;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// The online-copy journal of the tree file. ITreeVaultJournalProvider declares no members and
    /// nothing in the library reads or writes it, so it keeps no table; it only names the file it belongs to.
    /// </summary>
    public class SQLiteTreeVaultJournalProvider : ITreeVaultJournalProvider
    {
        public SQLiteTreeVaultJournalProvider(SQLiteStorage storage)
        {
            Storage = storage;
        }

        /// <summary>The file the journal belongs to.</summary>
        public SQLiteStorage Storage { get; }
    }
}
