using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>Sorted, updatable list of relationships.</summary>
    public interface IDbUpdatableRelationshipSortedList : IUpdatableSortedList<IDbRelationship>
    {
    }
}
