using System;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Citation option bits carried by CitationData.Info.</summary>
    [Flags]
    public enum CitationInfo
    {
        AllowNoComment = 1,
        AllowNoWebLink = 2,
        AllowNoFootnote = 4,
        AllowNoAbbreviation = 8
    }
}
