namespace VELBELIO.Data.NextDB
{
    /// <summary>Kind of an AW node; stored by name in AWNode.ObjectType.</summary>
    public enum DbAWNodeObjectType
    {
        Text
    }
}
