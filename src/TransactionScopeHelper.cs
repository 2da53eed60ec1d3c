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
      // Marks the value as cached so the getter will not reload it from configuration over ours.
      // If a field is absent, the null-conditional calls do nothing.
      trType?.GetField("_cachedMaxTimeout", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, true);
      trType?.GetField("_maximumTimeout", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, maximumTimeout);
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
