namespace VELBELIO.Data.DF.Utils.Media
{
    /// <summary>Where one media file is read from and written to.</summary>
    public interface IMediaPathService
    {
        string GetReadPath();
        string GetWritePath();
    }
}
