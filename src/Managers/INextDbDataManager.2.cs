/*
 * Internal contract that adds save and removal of NextDbRecord instances to IDbDataManager, each
 * reporting success as bool.
 */
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
    internal interface INextDbDataManager : IDbDataManager
    {
        bool SaveObject(NextDbRecord nextDbDO);
        bool RemoveObject(NextDbRecord nextDbDO);
    }
}
