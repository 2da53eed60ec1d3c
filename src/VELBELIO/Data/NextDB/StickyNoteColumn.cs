namespace VELBELIO.Data.NextDB
{
    /// <summary>Column indices of the StickyNote table (positions in NextDbStickyNoteMetaData).</summary>
    public enum StickyNoteColumn
    {
        PersonID = 1,
        Name = 2,
        NoteID = 3,
        Text = 4,
        CreatorEmail = 5,
        CreatorAlias = 6,
        IsHint = 7,
        IsDeleted = 8,
        ProcessingStatus = 9,
        IsLiked = 10,
        AuthorID = 11,
        AuthorPersonId = 12,
        PendingChanges = 13
    }
}
