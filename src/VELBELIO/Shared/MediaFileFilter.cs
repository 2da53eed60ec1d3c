namespace VELBELIO.Shared
{
    /// <summary>
    /// Which media files a media list shows.
    /// </summary>
    public enum MediaFileFilter
    {
        None = 0,
        All = 1
    }
}
