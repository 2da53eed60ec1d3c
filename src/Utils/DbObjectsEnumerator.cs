/*
 * Wraps an IDataObject enumerator and yields each item converted by a caller-supplied accessor.
 * MoveNext advances the inner enumerator and converts the new element at once, caching it so
 * Current does no work. After Dispose, every member throws ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Utils
{
  internal class DbObjectsEnumerator<DbObject> : IEnumerator<DbObject>, IDisposable, IEnumerator
  {
    #region Fields

    private IEnumerator<IDataObject> _dataObjEnumerator;
    private Func<IDataObject, DbObject> _dbObjectAccessor;
    private DbObject _currentObject;
    private bool _disposedValue;

    #endregion
    #region Constructors
    public DbObjectsEnumerator(IEnumerator<IDataObject> dataObjEnumerator, Func<IDataObject, DbObject> dbObjectAccessor)
    {
      if (dataObjEnumerator == null)
      {
        throw new ArgumentNullException("dataObjEnumerator");
      }

      if (dbObjectAccessor == null)
      {
        throw new ArgumentNullException("dbObjectAccessor");
      }

      _dataObjEnumerator = dataObjEnumerator;
      _dbObjectAccessor = dbObjectAccessor;
    }

    #endregion
    #region IEnumerator Methods
    public bool MoveNext()
    {
      CheckDosposed();

      bool result = _dataObjEnumerator.MoveNext();

      if (result)
      {
        // The accessor runs once per successful step, so repeated reads of Current return the same
        // cached object. Before the first MoveNext, Current is the type's default.
        _currentObject = _dbObjectAccessor(_dataObjEnumerator.Current);
      }

      return result;
    }

    public void Reset()
    {
      CheckDosposed();

      // Only rewinds the inner enumerator: _currentObject keeps the last converted value until the
      // next MoveNext.
      _dataObjEnumerator.Reset();
    }

    public DbObject Current
    {
      get
      {
        CheckDosposed();

        return _currentObject;
      }
    }

    object IEnumerator.Current
    {
      get
      {
        CheckDosposed();

        return Current;
      }
    }


    #endregion
    #region IDisposable Methods
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposedValue)
      {
        // The inner enumerator is disposed and dropped only on explicit disposal, and the flag
        // makes a second Dispose do nothing.
        if (disposing && _dataObjEnumerator != null)
        {
          _dataObjEnumerator.Dispose();
          _dataObjEnumerator = null;
        }

        _disposedValue = true;
      }
    }

    //
    // Summary:
    //     Releases unmanaged resources, and destroys/dereferences this object.
    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
    #endregion
    private void CheckDosposed()
    {
      if (_disposedValue)
      {
        throw new ObjectDisposedException(GetType().ToString());
      }
    }
  }
}
