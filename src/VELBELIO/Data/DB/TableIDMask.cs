using System;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Set of tables, one bit per table ID (mid_N = 1 &lt;&lt; N, N as in NextDbUtil.TableID).
    /// </summary>
    [Flags]
    public enum TableIDMask : long
    {
        none = 0,
        None = none,

        mid_1 = 1L << 1,    // ChildRelationship
        mid_2 = 1L << 2,    // Fact
        mid_4 = 1L << 4,    // Note
        mid_5 = 1L << 5,    // Person
        mid_6 = 1L << 6,    // Place
        mid_7 = 1L << 7,    // Relationship
        mid_10 = 1L << 10,  // MasterSource
        mid_14 = 1L << 14,  // MediaLink
        mid_16 = 1L << 16,  // Source
        mid_17 = 1L << 17,  // SourceLink
        mid_39 = 1L << 39,  // StickyNote

        ChildMemberID = mid_1,
        FactID = mid_2,
        NoteID = mid_4,
        PersonID = mid_5,
        PlaceID = mid_6,
        UnionID = mid_7,
        SourceID = mid_10,
        RepositoryID = 1L << 12,
        MultiMediaID = 1L << 13,
        MediaLinkID = mid_14,
        SourceCitationID = mid_16 | mid_17,
        StickyNoteID = mid_39
    }
}
