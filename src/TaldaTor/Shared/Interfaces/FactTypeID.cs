namespace TaldaTor.Shared.Interfaces
{
    /// <summary>
    /// IDs of built-in fact types as stored in Fact.FactTypeID (1 name, 48 sex). Identity,
    /// REL_UNDEFINEDRELATIONSHIP and UE_MULTI use IDs that no mapped built-in type takes.
    /// </summary>
    public enum FactTypeID
    {
        None = 0,
        PrimaryName = 1,
        Sex = 48,
        Identity = 53,
        REL_UNDEFINEDRELATIONSHIP = 84,
        UE_MULTI = 85
    }
}
