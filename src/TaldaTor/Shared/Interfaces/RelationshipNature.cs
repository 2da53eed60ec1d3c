namespace TaldaTor.Shared.Interfaces
{
    /// <summary>
    /// Nature of a child link or a union, stored in Relationship.Nature and
    /// ChildRelationship.Nature1/2. Child natures are 1-3, union natures 4-6; names that mean the
    /// same share a value.
    /// </summary>
    public enum RelationshipNature
    {
        Unknown = 0,
        Biological = 1,
        RelationshipChildNatural = Biological,
        Adopted = 2,
        Adoptive = Adopted,
        RelationshipChildAdopted = Adopted,
        Step = 3,
        RelationshipChildStep = Step,
        RelationSpouseMarriedNotCohabitation = 4,
        RelationNonMaritalPartnersNotCohabitation = 5,
        RelationshipUnionCivil = 6,
        Foster = 8,
        GestationalSurrogate = 9,
        GuardianLegal = 10,
        StepFoster = 11,
        Venture = 12,
        StepGuardian = 13,
        Guardian = 14,
        StepAdopted = 15
    }
}
