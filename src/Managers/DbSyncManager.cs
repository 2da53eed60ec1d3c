/*
 * Wraps an ISyncProvider for artifact-map lookups and edits keyed by velbelio IDs. Each of these
 * calls catches DataIsNotAvailableException and reports it to the exception notifyee, if one has
 * been set through SetExceptionNotifyee. The method then returns its starting value: false for the
 * bool methods and null for the ID lookup. Other exceptions propagate to the caller.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
  public class DbSyncManager : IDbSyncManager
  {
    private IVelbelioDatabaseNext _nextDB;
    private ISyncProvider _syncProvider;
    /// <summary>
    /// Null until SetExceptionNotifyee is called; while null, data-unavailable errors are dropped
    /// without any report.
    /// </summary>
    private IExceptionNotifyee _exceptionNotifyee;

    public DbSyncManager(IVelbelioDatabaseNext nextDB, ISyncProvider syncProvider)
    {
      _nextDB = nextDB;
      _syncProvider = syncProvider;
    }


    /// <summary>
    /// Read directly without the catch used by the other members, so any provider exception reaches
    /// the caller.
    /// </summary>
    public bool IsSyncDataAvailable
    {
      get { return _syncProvider.IsSyncDataAvailable; }
    }

    public bool IsMediaPresentInArtifactMap(int velbelioId)
    {
      // Stays false when the provider call throws DataIsNotAvailableException.
      bool result = false;
      try
      {
        result = _syncProvider.IsMediaPresentInArtifactMap(velbelioId);
      }
      catch (DataIsNotAvailableException ex)
      {
        if (_exceptionNotifyee != null)
          _exceptionNotifyee.HandleException(ex);
      }
      return result;
    }

    public bool ChangeVelbelioIdInArtifactMap(int currentVelbelioId, int newVelbelioId)
    {
      // A false result covers both a provider answer of false and a caught data-unavailable error.
      bool result = false;
      try
      {
        result = _syncProvider.ChangeVelbelioIdInArtifactMap(currentVelbelioId, newVelbelioId);
      }
      catch (DataIsNotAvailableException ex)
      {
        if (_exceptionNotifyee != null)
          _exceptionNotifyee.HandleException(ex);
      }
      return result;
    }

    public string GetArtifactAmtIdByVelbelioId(int velbelioId)
    {
      // Stays null when the provider call fails with DataIsNotAvailableException.
      string result = null;
      try
      {
        result = _syncProvider.GetArtifactAmtIdByVelbelioId(velbelioId);
      }
      catch (DataIsNotAvailableException ex)
      {
        if (_exceptionNotifyee != null)
          _exceptionNotifyee.HandleException(ex);
      }
      return result;
    }

    public void RemoveAllReferencesFromArtifactRef(string amtID)
    {
      try
      {
        _syncProvider.RemoveAllReferencesFromArtifactRef(amtID);
      }
      catch (DataIsNotAvailableException ex)
      {
        if (_exceptionNotifyee != null)
          _exceptionNotifyee.HandleException(ex);
      }
    }



    /// <summary>
    /// May be called at any time; passing null turns reporting off again.
    /// </summary>
    public void SetExceptionNotifyee(IExceptionNotifyee notifyee)
    {
      _exceptionNotifyee = notifyee;
    }
  }
}
