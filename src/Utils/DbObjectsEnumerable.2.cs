/*
 * Lazily maps a sequence of IDataObject records to DbObject values through an accessor, creating a
 * new DbObjectsEnumerator for each enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Utils
{
    /// <summary>
    /// Represents IEnumerable generic over object of type DbObject for NextDB
    /// </summary>
    /// <typeparam name="DbObject"></typeparam>
    internal class DbObjectsEnumerable<DbObject> : IEnumerable<DbObject>
    {
        private IEnumerable<IDataObject> _dataObjEnumerable;
        private Func<IDataObject, DbObject> _dbObjectAccessor;
        

        /// <summary>
        /// No null checks happen here; a null accessor is rejected only when enumeration starts, by
        /// the enumerator's constructor.
        /// </summary>
        public DbObjectsEnumerable(IEnumerable<IDataObject> dataObjEnumerable, Func<IDataObject, DbObject> dbObjectAccessor)
        {
            _dataObjEnumerable = dataObjEnumerable;
            _dbObjectAccessor = dbObjectAccessor;            
        }

        public IEnumerator<DbObject> GetEnumerator()
        {
            return new DbObjectsEnumerator<DbObject>(_dataObjEnumerable.GetEnumerator(), _dbObjectAccessor);
        }

        /// <summary>
        /// Non-generic enumeration reuses the generic method, so both return the same enumerator
        /// type.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
