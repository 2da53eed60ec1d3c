/*
 * Extends the person list with AKA support by holding the provider as ISortedPersonDataProvider,
 * the same object the base class holds. Each AKA method throws ObjectDisposedException once the
 * list is disposed and otherwise passes the call straight to that provider.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for person (with considering aka) over IDbPerson set
    /// </summary>
    internal class DbSearchablePersonWithAKAEntitiesSortedList : DbSearchablePersonSortedList, IPersonWithAKAEntitiesSortedList
    {
        private ISortedPersonDataProvider _sortedDataProvider;
        public DbSearchablePersonWithAKAEntitiesSortedList(ISortedPersonDataProvider sortedDataProvider, IDbObjectProvider<IDbPerson> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
            _sortedDataProvider = sortedDataProvider;
        }

        #region IPersonWithAKAEntitiesSortedList Members

        public bool IsAKARecord(int index)
        {
            // The check is needed because the base Dispose disposes this same provider, while this
            // field still holds its reference.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("DbSearchablePersonWithAKAEntitiesSortedList");
            }
            return _sortedDataProvider.IsAKARecord(index);
        }

        public void UpdateAKARecord(int akaRecordID)
        {
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("DbSearchablePersonWithAKAEntitiesSortedList");
            }

            _sortedDataProvider.UpdateAKARecord(akaRecordID);
        }

        /// <summary>
        /// considerAka defaults to true and is passed on as is; the provider's long index is
        /// narrowed to int.
        /// </summary>
        public int GetIndexByPersonId(int objectId, bool considerAka = true)
        {
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("DbSearchablePersonWithAKAEntitiesSortedList");
            }

            return (int)_sortedDataProvider.GetIndexByPersonId(objectId, considerAka);
        }

        #endregion
    }

}
