using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the ChildRelationship table.</summary>
    public interface IChildProvider : IDataObjectProvider
    {
        void ClearChildSortOrder();
        /// <summary>Calls <paramref name="callback"/> with (PersonID, RelationshipID) of every child link.</summary>
        void IterateChildRelationship(Action<long, long> callback, bool syncInProcess);
        /// <summary>
        /// Marks <paramref name="childRelationshipId"/> preferred when the person has no preferred
        /// parents yet; returns the ids of the rows changed, stamped with <paramref name="updateDate"/>.
        /// </summary>
        IEnumerable<long> SetPreferredChildRelationshipIfAbsent(int personId, int childRelationshipId, DateTime updateDate);
        /// <summary>
        /// Child links of one nature with the parent names; rows are indexed by ParentChildNameQueryColumn
        /// and the provider also implements ICustomSelectedSortedDataExtension.
        /// </summary>
        Task<ISortedDataProvider> GetRelationshipsWithParentByNature(int nature, bool sortByChildName, bool isAscending);
    }
}
