using System;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Setting table.</summary>
    public interface ISettingsProvider : IDataObjectProvider
    {
        /// <summary>Raised when the time of the latest local change moves.</summary>
        event EventHandler<EventArgs<DateTime>> LatestDateTimeLocalChanged;

        /// <summary>A sync version kept by the provider instead of the stored one; null when not set.</summary>
        long? CustomSyncVersion { get; set; }

        long MaxID { get; }

        long GetSyncVersion();
        long GetLatestSyncVersion();
    }
}
