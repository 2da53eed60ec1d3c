/*
 * Describes a stored place: a name and display name, its facts, the facts that refer to it and a
 * read-only count of references.
 */
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbPlace.</summary>
    public interface IDbPlace : IDbDataObject
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        IList<IDbFact> Facts { get; }
        int ReferenceCount { get; }
        IList<IDbFact> ReferencingFacts { get; }
    }
}
