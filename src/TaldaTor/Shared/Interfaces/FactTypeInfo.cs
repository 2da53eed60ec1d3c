using System;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>
    /// Fact type class bits, as in FactType.FactClass. Shared (512) marks facts that belong to a
    /// relationship (linked to the Relationship table) rather than to one person.
    /// </summary>
    [Flags]
    public enum FactTypeInfo
    {
        None = 0,
        Shared = 512,
        IsRelationshipFact = Shared
    }
}
