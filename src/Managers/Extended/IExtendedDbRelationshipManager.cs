/*
 * Declares async relationship queries by nature, or by nature and status, that return updatable
 * sorted lists.
 */
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbRelationshipManager
    {
        Task<IUpdatableSortedList<IDbRelationship>> GetRelationsByNature(int nature, bool sortByPerson1, bool isAscending = true);

        /// <summary>
        /// Nature and status are nullable here. The three fact flags default to false, so callers
        /// must turn each one on.
        /// </summary>
        Task<IUpdatableSortedList<IDbRelationship>> GetRelationsByNatureAndStatus(
            int? nature, int? status,
            bool sortByPerson1, bool isAscending = true, bool withMarriageFact = false, bool withDeathFact = false, bool withDivorceFact = false);
        }
}
