using System;
using System.Collections;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Utils
{
  //
  // Summary:
  //     Enumerable class that supports a simple iteration over a generic D.A.L collection.
  internal class DbObjectsEnumerable<DbObject> : IEnumerable<DbObject>, IEnumerable
  {
    /// <summary>
    /// Nothing is read or converted until enumeration starts.
    /// </summary>
    private IEnumerable<IDataObject> _dataObjEnumerable;
    private Func<IDataObject, DbObject> _dbObjectAccessor;

    public DbObjectsEnumerable(IEnumerable<IDataObject> dataObjEnumerable, Func<IDataObject, DbObject> dbObjectAccessor)
    {
      _dataObjEnumerable = dataObjEnumerable;
      _dbObjectAccessor = dbObjectAccessor;
    }
    //
    // Summary:
    //     Returns an enumerator that iterates through the collection.
    //
    // Returns:
    //     A System.Collections.IEnumerator that can be used to iterate through the collection.
    public IEnumerator<DbObject> GetEnumerator()
    {
      // Each call wraps a fresh source enumerator. A null accessor throws ArgumentNullException
      // here, not at construction.
      return new DbObjectsEnumerator<DbObject>(_dataObjEnumerable.GetEnumerator(), _dbObjectAccessor);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
