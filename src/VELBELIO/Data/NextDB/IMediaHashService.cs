/*
 * Returned for a media file by IDbManagerMediaServiceProvider and IMediaServiceContainer; declares
 * the same members as the Utils.Media interface of that name.
 */
namespace VELBELIO.Data.NextDB
{
    /// <summary>Content hash of one media file.</summary>
    public interface IMediaHashService
    {
        bool IsEnabled { get; }

        string CalculateFileHash();

        void UpdateFileHash();

        void EnableCalculation();

        void DisableCalculation();

        void OnIsEnabledRequirementsChanged();

        void SetFileHash(string fileHash);

        void Postpone();

        bool IsEqual(string path);
    }
}
