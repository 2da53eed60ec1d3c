/*
 * Reads and writes the sync version kept in the settings manager and caches the last known value.
 * A custom version, when set, overrides everything. Setting Version updates the cache and the
 * stored setting, then commits the settings provider.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    using System;

    using DF.DataObjectProvider;
    using Shared;

    public class SyncVersionManager : ISyncVersionManager
    {
        private readonly IDbSettingsManager _settingManager;
        private long _cachedVersion;

        public SyncVersionManager(IDbSettingsManager settingManager)
        {
            _settingManager = settingManager;
            _cachedVersion = _settingManager.SyncVersion;
        }

        public long Version
        {
            get
            {
                if (this.CustomVersion != null)
                {
                    return CustomVersion.Value;
                }
                else if (_cachedVersion == 0)
                {
                    return _settingManager.SyncVersion;
                }

                return _cachedVersion;
            }

            set
            {
                _cachedVersion = value;
                _settingManager.SyncVersion = value;

                _settingManager.SettingsProvider.Commit();
            }
        }

        public long? CustomVersion
        {
            get { return _settingManager.CustomSyncVersion; }
            set { _settingManager.CustomSyncVersion = value; }
        }
    }
}
