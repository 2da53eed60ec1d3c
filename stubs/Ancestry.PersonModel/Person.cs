// Stand-in for the outside person-model library: plain data filled by the caller.
using System.Collections.Generic;

namespace Ancestry.PersonModel
{
    /// <summary>A person with names, genders, events, family relations and identifiers.</summary>
    public class Person
    {
        public GID Gid { get; set; }
        public UpdateStateEnum? UpdateState { get; set; }
        public List<Name> Names { get; set; } = new List<Name>();
        public List<Gender> Genders { get; set; } = new List<Gender>();
        public List<Event> Events { get; set; } = new List<Event>();
        public List<FamilyRelation> Family { get; set; } = new List<FamilyRelation>();
        public List<Identifier> Identifiers { get; set; } = new List<Identifier>();
        public List<EvidencePointer> Evidence { get; set; } = new List<EvidencePointer>();
    }

    /// <summary>A person's identifier in an outside system.</summary>
    public class Identifier
    {
        public IdentifierType Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>The system an identifier belongs to.</summary>
    public enum IdentifierType
    {
        Unknown,
        Ancestry
    }

    /// <summary>A link from a person or fact to a citation.</summary>
    public class EvidencePointer
    {
        public GID Gid { get; set; }
    }

    /// <summary>A relation from a person to another person (the target).</summary>
    public class FamilyRelation
    {
        public string Id { get; set; }
        public FamilyRelationType Type { get; set; }
        public GID TargetGid { get; set; }
        public FamilyRelationModifierType Modifier { get; set; }
        public int? Priority { get; set; }
        public UpdateStateEnum? UpdateState { get; set; }
    }

    /// <summary>What the target is to the person.</summary>
    public enum FamilyRelationType
    {
        Father,
        Mother,
        Spouse,
        Child,
        Adopted
    }

    /// <summary>The nature of a family relation; the unset value means none was given.</summary>
    public enum FamilyRelationModifierType
    {
        None,
        Adoptive,
        Biological,
        Foster,
        GestationalSurrogate,
        GuardianLegal,
        Step,
        StepFoster,
        Unknown,
        Adopted,
        Venture,
        StepGuardian,
        Guardian,
        StepAdopted,
        Possible
    }
}
