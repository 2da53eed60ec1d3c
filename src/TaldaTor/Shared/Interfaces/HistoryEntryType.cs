namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Kind of object a history-list entry refers to (HistoryList.ObjectType).</summary>
    public enum HistoryEntryType
    {
    }
}
