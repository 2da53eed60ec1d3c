/*
 * Declares two extra child-relationship operations: a void call that takes a person and a child
 * relationship, and an async lookup by integer nature that returns a sorted list.
 */
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbChildRelationshipManager
    {
        void SetPreferredChildRelationshipIfAbsent(IDbPerson person, IDbChildRelationship childRelationship);
        Task<ICustomChildRelationshipSortedList> GetRelationshipsByNature(int nature, bool sortByChildName, bool isAscending = true);
    }
}
