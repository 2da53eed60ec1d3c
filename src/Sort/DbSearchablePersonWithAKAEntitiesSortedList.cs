/*
 * Extends the person list with queries about AKA records, which need the person-specific provider
 * interface. That provider is kept in a field of its own. Each method therefore first checks
 * IsDisposed and throws ObjectDisposedException, because base disposal disposes the provider but
 * clears only the base's reference.
 */
using System;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    internal class DbSearchablePersonWithAKAEntitiesSortedList : DbSearchablePersonSortedList, IPersonWithAKAEntitiesSortedList
    {
        private ISortedPersonDataProvider _sortedDataProvider;

        public DbSearchablePersonWithAKAEntitiesSortedList(
            ISortedPersonDataProvider sortedDataProvider,
            IDbObjectProvider<IDbPerson> dbObjectProvider,
            IExceptionNotifyee exceptionNotifyee = null
        ) : base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
        {
            _sortedDataProvider = sortedDataProvider;
        }

        /// <summary>
        /// Returns false after a handled data-unavailable error, so a failure reads as not an AKA
        /// record.
        /// </summary>
        public bool IsAKARecord(int index)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("DbSearchablePersonWithAKAEntitiesSortedList");
            }

            try
            {
                return _sortedDataProvider.IsAKARecord(index);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// A handled failure is swallowed and the method simply returns.
        /// </summary>
        public void UpdateAKARecord(int akaRecordID)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("DbSearchablePersonWithAKAEntitiesSortedList");
            }

            try
            {
                _sortedDataProvider.UpdateAKARecord(akaRecordID);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// considerAka is passed through to the provider. The long result is cast to int, and -1
        /// marks a handled failure.
        /// </summary>
        public int GetIndexByPersonId(int objectId, bool considerAka = true)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("DbSearchablePersonWithAKAEntitiesSortedList");
            }

            try
            {
                return (int)_sortedDataProvider.GetIndexByPersonId(objectId, considerAka);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }
    }
}
