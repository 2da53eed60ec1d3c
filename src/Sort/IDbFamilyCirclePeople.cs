/*
 * Declares a filterable sorted list of people tied to one person, each entry an id, name and
 * optional age. The list's scope is set asynchronously by a family circle level with an upper
 * bound, and name searches return every matching id.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbFamilyCirclePeople : IFilteredSortedList<(long id, string name, int? age)>
    {
        long PersonId { get; }

        int FamilyCircleLevel { get; }

        int MaxFamilyCircleLevel { get; }

        Task SetFamilyCircleLevel(int level);

        void UpdatePersonInfo(long id, string name, int year);

        Task<List<long>> FindAllNamesStartsWith(string beginString);

        Task<List<long>> FindAllNamesContains(string namePart);
    }

}
