namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Column indexes of the rows of the child-with-parent sorted query.</summary>
    public enum ParentChildNameQueryColumn
    {
        RelationID = 0,
        ParentID = 1,
        ChildName = 2,
        ParentName = 3,
        NatureId = 4
    }
}
