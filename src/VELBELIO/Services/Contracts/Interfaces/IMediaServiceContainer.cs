using VELBELIO.Data.NextDB;

namespace VELBELIO.Services.Contracts.Interfaces
{
    /// <summary>A media item that hands out its hash and path services.</summary>
    public interface IMediaServiceContainer
    {
        IMediaHashService GetHashService();

        IMediaPathService GetPathService();
    }
}
