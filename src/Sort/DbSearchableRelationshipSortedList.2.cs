/*
 * Updatable sorted list of relationships that only fixes the item type to IDbRelationship;
 * caching, filtering and updating all come from the base classes.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for family over IDbRelationship set
    /// </summary>
    internal class DbSearchableRelationshipSortedList : UpdatableList<IDbRelationship>, IDbUpdatableRelationshipSortedList
    {
        public DbSearchableRelationshipSortedList(IUpdatableSortedDataProvider sortedDataProvider, IDbObjectProvider<IDbRelationship> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
        }
    }

}
