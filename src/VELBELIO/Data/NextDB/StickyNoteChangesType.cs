using System;

namespace VELBELIO.Data.NextDB
{
    /// <summary>Sticky-note changes not yet synchronised (StickyNote.HasPendingChanges, a long column).</summary>
    [Flags]
    public enum StickyNoteChangesType : long
    {
        ProcessingStatus = 1,
        IsLiked = 2,
        IsDeleted = 4
    }
}
