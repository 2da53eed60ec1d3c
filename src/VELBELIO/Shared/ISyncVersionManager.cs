namespace VELBELIO.Shared
{
    /// <summary>
    /// The sync version stamped on changed records; CustomVersion, when set, overrides it.
    /// </summary>
    public interface ISyncVersionManager
    {
        long Version { get; set; }

        long? CustomVersion { get; set; }
    }
}
