/*
 * Declares an internal provider that yields objects either from an IDataObject or from a cache by
 * integer id.
 */
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Sort
{
    internal interface IDbObjectProvider<DataObjectType>
    {
        DataObjectType GetObjectByIDataObject(IDataObject ido);

        DataObjectType GetCachedObjectByID(int idObject);
    }
}
