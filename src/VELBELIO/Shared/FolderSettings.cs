namespace VELBELIO.Shared
{
    /// <summary>Media folder view settings, passed through to the media file provider.</summary>
    public struct FolderSettings
    {
    }
}
