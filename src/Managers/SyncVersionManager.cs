/*
 * Holds the sync version kept in settings, with an in-memory copy so reads skip the settings
 * manager. A custom version stored in settings overrides both whenever it is set.
 */
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;
namespace VELBELIO.Data.NextDB.Managers
{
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
        if (CustomVersion != null)
          return CustomVersion.Value;
        // A cached 0, as when settings held 0 at construction, falls back to reading settings on
        // every access until a nonzero value is set.
        if (_cachedVersion == 0)
          return _settingManager.SyncVersion;
        return _cachedVersion;
      }
      set
      {
        // Each set updates the cache, writes the setting and commits the settings provider
        // straight away.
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
