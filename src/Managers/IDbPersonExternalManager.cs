/*
 * Declares how person records map to string IDs held per external provider. It covers creation,
 * lookup, raw insert, save and remove, listing per provider, lookup and setting of the external
 * ID, and a per-provider Flush.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPersonExternalManager : IDbDataManager
    {
        IDbPersonExternal CreatePersonExternal(int id, int personId, int providerId, string externalId);
        IDbPersonExternal Get(int id);
        IDbPersonExternal InsertObject(object[] data);
        bool SaveObject(IDbPersonExternal dbDO);
        bool RemoveObject(IDbPersonExternal dbDO);

        IList<IDbPersonExternal> GetExternalPeople(int providerId);
        /// <summary>
        /// Takes internalId as long and returns an int, while GetExternalId and SetExternalId below
        /// take an int internalId.
        /// </summary>
        int FindPersonExternal(int providerId, long internalId);

        void Flush(int providerId);

        string GetExternalId(int providerId, int internalId);
        void SetExternalId(int providerId, int internalId, string externalId);
    }
}
