/*
 * Defines the base contract for disposable, index-addressed sorted lists keyed by integer ids.
 * Three extensions build on it: one that can reload and filter, one for people that adds AKA
 * entries, and one that filters without reloading.
 */
using VELBELIO.Shared.SortedList;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface ISortedList<T> : IDisposable
    {
        int GetObjectIdByIndex(int index);
        bool Contains(int itemId);
        int IndexOf(int itemId);
        int Count { get; }        
        T this[int index] { get; }
        bool IsDisposed { get; }

        IList<int> GetOrderedIDs();

        /// <summary>
        /// Returns items in a slice instead of one at a time through the indexer.
        /// </summary>
        IList<T> FetchRange(int startIndex, int count);
    }

    public interface IUpdatableSortedList<T> : ISortedList<T>
    {
        Task Update();

        /// <summary>
        /// Takes a long record id while the base lookups use int ids.
        /// </summary>
        void UpdateRecord(long recordID);

        IList<int> GetFilteredIds();

        /// <summary>
        /// The defaults are FilterMode.ShowFiltered and emptyIdsListResetsFilter true, so a call
        /// with only an id list uses both.
        /// </summary>
        Task SetFilteredIds(IList<int> filteredIds, FilterMode filterMode = FilterMode.ShowFiltered,
            bool emptyIdsListResetsFilter = true);

        FilterMode FilterMode { get; }
    }

    public interface IPersonWithAKAEntitiesSortedList :
        IDbUpdatablePersonSortedList
    {
        bool IsAKARecord(int index);
        void UpdateAKARecord(int akaRecordID);
        /// <summary>
        /// considerAka defaults to true.
        /// </summary>
        int GetIndexByPersonId(int objectId, bool considerAka = true);
    }

    /// <summary>
    /// Carries the same filter members as IUpdatableSortedList but no Update or UpdateRecord, so
    /// through this interface a list can be filtered but not reloaded.
    /// </summary>
    public interface IFilteredSortedList<T> : ISortedList<T>
    {
        IList<int> GetFilteredIds();

        Task SetFilteredIds(IList<int> filteredIds, FilterMode filterMode = FilterMode.ShowFiltered,
            bool emptyIdsListResetsFilter = true);

        FilterMode FilterMode { get; }
    }
}
