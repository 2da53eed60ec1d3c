using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// The journal of the tree file. IJournalProvider declares no members and nothing in the
    /// library reads or writes a journal, so it keeps no table.
    /// </summary>
    public class SQLiteJournalProvider : IJournalProvider
    {
    }
}
