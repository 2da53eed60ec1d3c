/*
 * Wraps a sequence of IDataObject records as a sequence of T by handing each record to an accessor
 * function, with the conversion deferred to a NextDbEnumerator created for each enumeration.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Provides IEnumerable over IDbDataObject objects 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class NextDbEnumerable<T> : IEnumerable<T> where T : IDbDataObject
    {
        private IEnumerable<IDataObject> _idos;
        private Func<IDataObject, T> _dbObjectAccessor;

        public NextDbEnumerable(IEnumerable<IDataObject> idos, Func<IDataObject, T> dbObjectAccessor)
        {
            _idos = idos;
            _dbObjectAccessor = dbObjectAccessor;
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// Each call asks the source for a fresh enumerator, so the sequence can be walked several
        /// times if the underlying source allows it.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new NextDbEnumerator<T>(_idos.GetEnumerator(), _dbObjectAccessor);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new NextDbEnumerator<T>(_idos.GetEnumerator(), _dbObjectAccessor);
        }

        #endregion
    }

}
