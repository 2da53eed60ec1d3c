/*
 * Adapts a DF.Utils media path service to the TaldaTor shared IMediaPathService by forwarding read
 * and write path requests.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using TaldaTor.Shared.Interfaces;

    /// <summary>Decorator pattern implementation.</summary>
    public class NextDbMediaPathService : IMediaPathService
    {
        private readonly DF.Utils.Media.IMediaPathService _baseService;

        public NextDbMediaPathService(DF.Utils.Media.IMediaPathService baseService)
        {
            _baseService = baseService;
        }

        /// <summary>
        /// Unlike the hash decorator, there is no null-conditional here, so a null base service
        /// throws NullReferenceException on the first call.
        /// </summary>
        public string GetReadPath()
        {
            return _baseService.GetReadPath();
        }

        public string GetWritePath()
        {
            return _baseService.GetWritePath();
        }
    }
}
