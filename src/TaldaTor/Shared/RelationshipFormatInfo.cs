namespace TaldaTor.Shared
{
    /// <summary>Display options of a relationship.</summary>
    public class RelationshipFormatInfo : FormatInfo
    {
        public static RelationshipFormatInfo Default { get; } = new RelationshipFormatInfo();
    }
}
