/*
 * Declares a synced object that links a person id and a provider id, with a settable external id
 * and status.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public interface IDbPersonExternal : IDbSyncDataObject
    {
        int PersonId { get; }
        int ProviderId { get; }
        string ExternalId { get; set; }
        string Status { get; set; }
    }
}
