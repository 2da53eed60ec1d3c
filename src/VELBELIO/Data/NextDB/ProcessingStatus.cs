namespace VELBELIO.Data.NextDB
{
    /// <summary>Processing state of a sticky note (StickyNote.ProcessingStatus); completed is 2.</summary>
    public enum ProcessingStatus
    {
        Unread = 0,
        Completed = 2,
        Deleted = 3
    }
}
