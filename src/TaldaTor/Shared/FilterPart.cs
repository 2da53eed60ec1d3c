namespace TaldaTor.Shared
{
    /// <summary>Which part of a person's data a simple person filter looks at.</summary>
    public enum FilterPart
    {
        Any,
        Value,
        Date,
        DateOrValue,
        Place,
        Note,
        MediaNote,
        SourceNote,
        Union,
        Nature,
        RelationshipStatus,
        ChildNature,
        SourceCitation,
        MediaFile,
        MediaCaption,
        StickyNotes
    }
}
