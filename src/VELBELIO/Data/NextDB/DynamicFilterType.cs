namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// Kind of a dynamic filter / person group (DynamicFilter.Type). AncestorsDescendants is the
    /// four-colour group that also takes descendants; AncestorsAndDescendants is the plain one.
    /// </summary>
    public enum DynamicFilterType
    {
        Custom = 0,
        Current = 1,
        Ancestors = 2,
        Descendants = 3,
        AncestorsAndDescendants = 4,
        FourColors = 5,
        AncestorsDescendants = 6
    }
}
