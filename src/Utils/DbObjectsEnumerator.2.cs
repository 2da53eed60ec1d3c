using System;
using System.Collections;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Utils
{
    /// <summary>
    /// Represents IEnumerator over generic object of type DbObject for NextDB
    /// Implements IDisposable pattern.
    /// </summary>
    /// <typeparam name="DbObject"></typeparam>
    internal class DbObjectsEnumerator<DbObject> : IEnumerator<DbObject>
    {
        /// <summary>
        /// Set to null on dispose; after that every member throws ObjectDisposedException through
        /// CheckDosposed.
        /// </summary>
        private IEnumerator<IDataObject> _dataObjEnumerator;
        private Func<IDataObject, DbObject> _dbObjectAccessor;
        /// <summary>
        /// Holds the last converted object; the accessor runs once per MoveNext, not once per
        /// Current read.
        /// </summary>
        private DbObject _currentObject;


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

        #region IDisposable Pattern Control
        private bool _disposedValue = false;
        /// <summary>
        /// Releases all resources used by this IEnumerator.
        /// </summary>
        /// <param name="disposing">Whether or nor the user is explicitly disposing (vs. a finalizer doing so)</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_dataObjEnumerator != null)
                    {
                        _dataObjEnumerator.Dispose();
                        _dataObjEnumerator = null;
                    }
                }
            }
            // Set even on a finalizer-path call, so a second Dispose does nothing.
            _disposedValue = true;
        }

        /// <summary>
        /// Releases all resources used by this IEnumerator.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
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

        #region IEnumerator<DbObject> Members

        /// <summary>
        /// Before the first MoveNext, and after MoveNext returns false, this returns the default
        /// value or the previous item.
        /// </summary>
        public DbObject Current
        {
            get 
            {
                CheckDosposed();
                return _currentObject; 
            }
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get
            {
                CheckDosposed();
                return this.Current;
            }
        }

        public bool MoveNext()
        {
            CheckDosposed();
            var result = _dataObjEnumerator.MoveNext();
            if (result)
            {
                // Only advances on success, so the last item stays in _currentObject after the end
                // is reached.
                _currentObject = _dbObjectAccessor(_dataObjEnumerator.Current);
            }
            return result;
        }

        public void Reset()
        {
            CheckDosposed();
            // _currentObject is not cleared, so Current still returns the old item until the next
            // MoveNext.
            _dataObjEnumerator.Reset();            
        }

        #endregion

        
    }

}
