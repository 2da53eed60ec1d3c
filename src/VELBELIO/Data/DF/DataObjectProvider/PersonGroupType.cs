namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Kind of person group, passed through to the person-group provider.</summary>
    public enum PersonGroupType
    {
    }
}
