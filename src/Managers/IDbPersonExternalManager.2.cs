/*
 * Declares storage linking people to external provider records, with typed Get, InsertObject,
 * SaveObject and RemoveObject over IDbDataManager.
 */
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPersonExternalManager : IDbDataManager
    {
        /// <summary>
        /// The caller supplies the record ID as well as the person, provider and external IDs.
        /// </summary>
        IDbPersonExternal CreatePersonExternal(int id, int personId, int providerId, string externalId);
        IDbPersonExternal Get(int id);

        IDbPersonExternal InsertObject(object[] data);

        bool SaveObject(IDbPersonExternal dbDO);

        bool RemoveObject(IDbPersonExternal dbDO);

        IList<IDbPersonExternal> GetExternalPeople(int providerId);
        int FindPersonExternal(int providerId, long internalId);

    }
}
