/*
 * Declares a disposable, index-addressed view over ordered items that are also reachable by
 * integer id, plus a variant for child-parent relationship entries.
 */
using VELBELIO.Data.NextDB.Managers.Extended.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface ICustomSelectionSortedList<T> : IDisposable
    {
        int GetObjectIdByIndex(int index);
        bool Contains(int itemId);
        int IndexOf(int itemId);
        int Count { get; }        
        T this[int index] { get; }
        bool IsDisposed { get; }
        IList<int> GetOrderedIDs();
        IList<T> FetchRange(int startIndex, int count);
    }

    public interface ICustomChildRelationshipSortedList : ICustomSelectionSortedList<ChildParentRelationshipInfo>
    {
        /// <summary>
        /// The variant adds asynchronous access to relationship ids and natures, both returned as
        /// whole lists rather than per index.
        /// </summary>
        Task<IList<long>> GetOrederedChildRelatIdAsync();
        Task<IList<int>> GetOrederedChildNatureAsync();
    }

}
