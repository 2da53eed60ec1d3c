using System;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Publication attribute bits (Publication.Attributes).</summary>
    [Flags]
    public enum PublicationAttributes
    {
        None = 0
    }
}
