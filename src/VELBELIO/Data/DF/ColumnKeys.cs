namespace VELBELIO.Data.DF
{
    /// <summary>
    /// Named by a using alias (Columns) in record files; the records keep their column names as their own constants.
    /// </summary>
    public static class ColumnKeys
    {
    }
}
