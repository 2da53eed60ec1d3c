using System;
using System.Reflection;
using System.Transactions;

namespace VELBELIO.Data.NextDB
{
  /// <summary>
  /// Raises TransactionManager.MaximumTimeout for the whole process, not one thread, until
  /// disposed. Overlapping instances must be disposed in reverse order, or an earlier value is
  /// restored.
  /// </summary>
  public class TransactionScopeHelper : IDisposable
  {
    #region private fields

    private TimeSpan _cachedMaximumTimeout;
    private bool disposedValue = false;
    #endregion
    #region constructors
    public TransactionScopeHelper(TimeSpan maximumTimeout)
    {
      // Reading the public property first makes the framework load and cache its configured value,
      // which Dispose restores.
      _cachedMaximumTimeout = TransactionManager.MaximumTimeout;

      Type trType = typeof(TransactionManager);
      // Marks the value as cached (.NET Framework) or drops the machine settings (Mono) so the getter
      // will not read configuration over ours. Each runtime has only its own fields; the
      // null-conditional calls pass over the others.
      trType?.GetField("_cachedMaxTimeout", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, true);
      trType?.GetField("machineSettings", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
      trType?.GetField("_maximumTimeout", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, maximumTimeout);
      trType?.GetField("maxTimeout", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, maximumTimeout);
    }
    #endregion

    #region IDisposable Methods

    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          // Return the default value
          Type trType = typeof(TransactionManager);
          trType?.GetField("_maximumTimeout", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, _cachedMaximumTimeout);
          trType?.GetField("maxTimeout", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, _cachedMaximumTimeout);
        }

        disposedValue = true;
      }
    }
    #endregion

    public void Dispose()
    {
      Dispose(true);
    }
  }
}
