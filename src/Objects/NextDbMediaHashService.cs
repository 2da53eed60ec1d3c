/*
 * Adapts a DF.Utils media hash service to the TaldaTor shared IMediaHashService by forwarding each
 * call to the wrapped instance. The wrapped service may be null: every member uses
 * null-conditional calls, so actions then do nothing, CalculateFileHash returns null, and
 * IsEnabled and IsEqual return false.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using TaldaTor.Shared.Interfaces;

    /// <summary>Decorator pattern implementation.</summary>
    public class NextDbMediaHashService : IMediaHashService
    {
        private readonly DF.Utils.Media.IMediaHashService _baseService;

        public NextDbMediaHashService(DF.Utils.Media.IMediaHashService baseService)
        {
            _baseService = baseService;
        }

        public string CalculateFileHash()
        {
            return _baseService?.CalculateFileHash();
        }

        public void UpdateFileHash()
        {
            _baseService?.UpdateFileHash();
        }

        public bool IsEnabled => _baseService?.IsEnabled ?? false;

        public void EnableCalculation()
        {
            // Skips the forward when already enabled. With a null base, IsEnabled is false, so
            // control falls through to a call that does nothing.
            if (IsEnabled)
            {
                return;
            }

            _baseService?.EnableCalculation();
        }

        public void DisableCalculation()
        {
            // Mirrors EnableCalculation and only forwards when the wrapped service reports that it
            // is enabled.
            if (!IsEnabled)
            {
                return;
            }

            _baseService?.DisableCalculation();
        }

        public void OnIsEnabledRequirementsChanged()
        {
            _baseService?.OnIsEnabledRequirementsChanged();
        }

        public void SetFileHash(string fileHash)
        {
            _baseService?.SetFileHash(fileHash);
        }

        public void Postpone()
        {
            _baseService?.Postpone();
        }

        public bool IsEqual(string path)
        {
            return _baseService?.IsEqual(path) ?? false;
        }
    }
}
