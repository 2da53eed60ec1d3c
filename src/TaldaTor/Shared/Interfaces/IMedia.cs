namespace TaldaTor.Shared.Interfaces
{
    /// <summary>A media item of the host; ID is the MediaFile row ID.</summary>
    public interface IMedia
    {
        int ID { get; }
    }
}
