namespace VELBELIO.Data.DF.Providers.IDO
{
    /// <summary>
    /// A cache that can drop its dead entries on request.
    /// </summary>
    public interface ISupportCleanup
    {
        void Cleanup();
    }
}
