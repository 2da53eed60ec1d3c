namespace VELBELIO.Data.NextDB
{
    /// <summary>Hands out the hash and path services of a media file by its ID.</summary>
    public interface IDbManagerMediaServiceProvider
    {
        IMediaHashService GetHashService(int id);

        IMediaPathService GetPathService(int id);
    }
}
