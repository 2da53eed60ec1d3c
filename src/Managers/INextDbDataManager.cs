/*
 * An internal interface that adds save and remove for NextDbRecord objects, each returning a bool.
 */
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB.Managers
{
    interface INextDbDataManager : IDbDataManager
    {
        bool SaveObject(NextDbRecord nextDbDO);
        bool RemoveObject(NextDbRecord nextDbDO);
    }
}
