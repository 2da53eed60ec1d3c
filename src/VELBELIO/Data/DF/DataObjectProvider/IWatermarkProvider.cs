namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Watermark table.</summary>
    public interface IWatermarkProvider : IDataObjectProvider
    {
        string DefaultWatermarkName { get; }
    }
}
