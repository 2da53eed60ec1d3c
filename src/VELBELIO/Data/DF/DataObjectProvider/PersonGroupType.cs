namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Kind of person group, stored in PersonGroup.Type; the values are those of DynamicFilterType.</summary>
    public enum PersonGroupType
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
