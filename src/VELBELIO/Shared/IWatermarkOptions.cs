namespace VELBELIO.Shared
{
    /// <summary>
    /// Options of a watermark, kept by the host.
    /// </summary>
    public interface IWatermarkOptions
    {
    }
}
