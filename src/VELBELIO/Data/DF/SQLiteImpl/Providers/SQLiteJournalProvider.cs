using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// The journal of the tree file. IJournalProvider declares no members and nothing in the
    /// library reads or writes a journal, so it keeps no table; it only names the file it belongs to.
    /// </summary>
    public class SQLiteJournalProvider : IJournalProvider
    {
        public SQLiteJournalProvider(SQLiteStorage storage)
        {
            Storage = storage;
        }

        /// <summary>The file the journal belongs to.</summary>
        public SQLiteStorage Storage { get; }
    }
}
