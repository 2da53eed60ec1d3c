/*
 * Joins IDbDataManager with IPersonGroup and adds a typed InsertObject taking a raw value array.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPersonGroupManager : IDbDataManager, IPersonGroup
    {
        IDbPersonGroup InsertObject(object[] data);
    }
}
