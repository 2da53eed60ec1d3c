/*
 * Gives relationships the plain updatable sorted list with no extra searches. The class only binds
 * the element type to IDbRelationship and adds the relationship list interface.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    internal class DbSearchableRelationshipSortedList : 
        UpdatableList<IDbRelationship>,
        IDbUpdatableRelationshipSortedList
    {
        public DbSearchableRelationshipSortedList(
            IUpdatableSortedDataProvider sortedDataProvider,
            IDbObjectProvider<IDbRelationship> dbObjectProvider,
            IExceptionNotifyee exceptionNotifyee = null
        ) : base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
        {
        }
    }
}
