namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>How a sort column is compared.</summary>
    public enum SortDescriptorSortOrder
    {
        Default = 0,
        Primary = 1,
        NullsLast = 2,
        Numeric = 3,
        Text = 4,
        SdCommon = 5,
        SdPath = 6
    }
}
