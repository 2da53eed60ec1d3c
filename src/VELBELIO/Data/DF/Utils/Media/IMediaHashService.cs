namespace VELBELIO.Data.DF.Utils.Media
{
    /// <summary>Content hash of one media file, kept in its row.</summary>
    public interface IMediaHashService
    {
        bool IsEnabled { get; }

        string CalculateFileHash();
        void UpdateFileHash();
        void SetFileHash(string fileHash);
        /// <summary>True when the file at <paramref name="path"/> has the stored hash.</summary>
        bool IsEqual(string path);
        void EnableCalculation();
        void DisableCalculation();
        void OnIsEnabledRequirementsChanged();
        /// <summary>Defers the hash calculation to a later time.</summary>
        void Postpone();
    }
}
