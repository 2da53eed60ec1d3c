namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Kind of change in a change entry.
    /// </summary>
    public enum DataOperation
    {
        Add,
        Update,
        Delete
    }
}
