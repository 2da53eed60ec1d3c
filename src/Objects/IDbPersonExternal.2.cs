/*
 * Declares a record that links a person id to a provider id and an external string id, with a
 * writable Status.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public interface IDbPersonExternal : IDbDataObject, IDbDataObjectMetaData
    {
        int PersonId { get; }
        int ProviderId { get; }
        string ExternalId { get; }
        string Status { get; set; }
    }
}
