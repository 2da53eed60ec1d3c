namespace VELBELIO.Data.NextDB.Search
{
    /// <summary>Column indices of searchable fields (MediaFile.Thumbnail, Note.NoteText).</summary>
    public enum FieldId
    {
        NoteText = 7,
        Thumbnail = 17
    }
}
