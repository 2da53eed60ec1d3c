namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Information about one media file (target of a using alias in IDbMediaFileManager).</summary>
    public class MediaFileInfo
    {
    }
}
