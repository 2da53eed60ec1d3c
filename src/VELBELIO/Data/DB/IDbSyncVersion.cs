namespace VELBELIO.Data.DB
{
    /// <summary>
    /// A record stamped with the sync version of its last save.
    /// </summary>
    public interface IDbSyncVersion
    {
        long SyncVersion { get; set; }
    }
}
