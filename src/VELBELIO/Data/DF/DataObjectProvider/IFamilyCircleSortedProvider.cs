using System.Threading.Tasks;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>
    /// Sorted relatives of one person up to a circle level; rows carry the FamilyCircleFields columns.
    /// </summary>
    public interface IFamilyCircleSortedProvider : IUpdatableSortedDataProvider
    {
        long PersonId { get; }

        int FamilyCircleLevel { get; }

        int MaxFamilyCircleLevel { get; }

        Task SetFamilyCircleLevel(int level);
        void UpdatePersonInfo(long id, string name, int year);
    }
}
