/*
 * Keeps a per-thread flag that is true, false or null. Constructing an instance sets it to true
 * for the current thread and disposing clears it to null, so a using block marks that thread for
 * its duration. Static setters write the flag directly, and IsAnsyncableSaving reads it, null when
 * never set.
 */
using System;
using System.Threading;

namespace VELBELIO.Data.NextDB.Utils
{
  public class AncestryUnsyncableSaving : IDisposable
  {
    #region Fields

    private static ThreadLocal<bool?> _tlValue = new ThreadLocal<bool?>();
    private bool _disposedValue = false;

    #endregion
    #region Constructors

    public AncestryUnsyncableSaving()
    {
      AncestryUnsyncableSaving._tlValue.Value = true;
    }

    #endregion
    #region IDisposable Methods

    /// <summary>
    /// Clears the flag rather than restoring its earlier value, so after a nested scope ends the
    /// flag is null, not the outer setting.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposedValue)
      {
        if (disposing)
        {
          // Return the default value
          _tlValue.Value = null;
        }

        _disposedValue = true;
      }
    }

    #region IDisposable Support
    public void Dispose()
    {
      Dispose(true);
    }
    #endregion
    #endregion

    #region Public Methods
    public static bool? IsAnsyncableSaving
    {
      get
      {
        var isAnsyncableSaving = AncestryUnsyncableSaving._tlValue.Value;
        return isAnsyncableSaving;
      }
    }

    public static void SetIsAnsyncableSaving()
    {
      _tlValue.Value = true;
    }

    public static void SetIsSyncableSaving()
    {
      _tlValue.Value = false;
    }

    public static void ResetIsAnsyncableSaving()
    {
      _tlValue.Value = null;
    }


    #endregion
  }
}
