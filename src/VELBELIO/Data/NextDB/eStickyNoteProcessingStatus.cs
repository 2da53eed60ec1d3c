namespace VELBELIO.Data.NextDB
{
    /// <summary>Sticky-note status written when marking a note processed is undone (0, as unread).</summary>
    public enum eStickyNoteProcessingStatus
    {
        Pending = 0
    }
}
