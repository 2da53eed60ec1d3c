/*
 * Implements the object-provider interface with two delegates: one builds an object from an
 * IDataObject record, and an optional one looks an object up by integer ID.
 */
using System;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Functions accessors implementation of IDbObjectProvider interface
    /// </summary>
    /// <typeparam name="DataObjectType"></typeparam>
    internal class AccessorsDbObjectProvider<DataObjectType> : IDbObjectProvider<DataObjectType>
    {
        private Func<VELBELIO.Data.DF.DataObjects.IDataObject, DataObjectType> _dbObjectAccessor;
        private Func<int, DataObjectType> _dbObjectAccessorById;

        public AccessorsDbObjectProvider(Func<VELBELIO.Data.DF.DataObjects.IDataObject, DataObjectType> dbObjectAccessor, Func<int, DataObjectType> dbObjectAccessorById)
        {
            // Only the record accessor is required; the by-ID accessor may be null.
            if (dbObjectAccessor == null)
            {
                throw new ArgumentNullException("dbObjectAccessor");
            }

            _dbObjectAccessor = dbObjectAccessor;
            _dbObjectAccessorById = dbObjectAccessorById;
        }

        public DataObjectType GetObjectByIDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return _dbObjectAccessor(ido);
        }

        /// <summary>
        /// With no by-ID accessor this returns default, which for reference types makes SortedList
        /// fall back to reading the record and building the object again.
        /// </summary>
        public DataObjectType GetCachedObjectByID(int idObject)
        {
            DataObjectType result = default(DataObjectType);
            if (_dbObjectAccessorById != null)
            {
                result = _dbObjectAccessorById(idObject);
            }
            return result;
        }
    }

}
