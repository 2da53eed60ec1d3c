/*
 * Walks an IDataObject enumerator and presents each record as T through the accessor; moving,
 * resetting and disposing are passed straight to the inner enumerator.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Provides IEnumerator over IDbDataObject items
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class NextDbEnumerator<T> : IEnumerator<T> where T : IDbDataObject
    {
        private IEnumerator<IDataObject> _idos;
        private Func<IDataObject, T> _dbObjectAccessor;

        public NextDbEnumerator(IEnumerator<IDataObject> idos, Func<IDataObject, T> dbObjectAccessor)
        {
            _idos = idos;
            _dbObjectAccessor = dbObjectAccessor;
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// The accessor runs on every read of Current, not once per MoveNext, so reading Current
        /// twice at one position calls it twice; a null record yields default(T) without calling
        /// the accessor.
        /// </summary>
        public T Current
        {
            get 
            {
                var result = default(T);
                var dataObj = _idos.Current;
                if (dataObj != null)
                {
                    result = _dbObjectAccessor(dataObj);
                }
                return result;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposing this enumerator disposes the inner one it was given, so the caller must not
        /// reuse that inner enumerator afterwards.
        /// </summary>
        public void Dispose()
        {
            _idos.Dispose();
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public bool MoveNext()
        {
            return _idos.MoveNext();            
        }

        public void Reset()
        {
            _idos.Reset();            
        }

        #endregion
    }

}
