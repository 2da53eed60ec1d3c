/*
 * Record tying a person to a relationship, comparable for sorting, with order, nature, privacy and
 * preferred flags.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbChildRelationship.</summary>
    public interface IDbChildRelationship : IDbDataObject, IComparable
    {
        int PersonId { get; set; }
        int RelationshipId { get; set; }
        /// <summary>
        /// Carries the relationship object beside RelationshipId; the interface does not keep the
        /// two in step.
        /// </summary>
        IDbRelationship Relationship { get; set; }
        int Nature1 { get; set; }
        int Nature2 { get; set; }
        int Order { get; set; }
        bool Private { get; set; }
        bool Preferred { get; set; }
        DateTime UpdateDate { get; set; }
    }
}
