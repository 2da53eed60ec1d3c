namespace VELBELIO.Data.DB
{
    /// <summary>
    /// A stored record that takes part in sync.
    /// </summary>
    public interface IDbSyncDataObject : IDbDataObject
    {
    }
}
