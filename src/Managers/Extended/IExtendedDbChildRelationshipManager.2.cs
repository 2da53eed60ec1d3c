/*
 * Declares a single operation taking a person and a child relationship to set as preferred when
 * none is set.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbChildRelationshipManager
    {
        void SetPreferredChildRelationshipIfAbsent(IDbPerson person, IDbChildRelationship childRelationship);
    }
}
