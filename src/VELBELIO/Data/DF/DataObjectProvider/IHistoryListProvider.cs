namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the HistoryList table.</summary>
    public interface IHistoryListProvider : IDataObjectProvider
    {
        /// <summary>Removes the newest entry; false when the list is empty.</summary>
        bool RemoveTopHistoryItem();
    }
}
