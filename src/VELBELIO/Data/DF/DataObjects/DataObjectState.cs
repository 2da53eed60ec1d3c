namespace VELBELIO.Data.DF.DataObjects
{
    /// <summary>
    /// Life state of a row object: Added is a live row stored in the table, Deleted a removed one.
    /// </summary>
    public enum DataObjectState
    {
        NotInitialized,
        Added,
        Deleted
    }
}
