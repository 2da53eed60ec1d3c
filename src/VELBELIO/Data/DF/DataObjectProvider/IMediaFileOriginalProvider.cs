namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the MediaFileOriginal table.</summary>
    public interface IMediaFileOriginalProvider : IDataObjectProvider
    {
    }
}
