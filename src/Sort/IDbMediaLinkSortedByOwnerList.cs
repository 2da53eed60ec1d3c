/*
 * Declares a disposable list of media links ordered by owner, with lookups returning the first
 * position for a fact, citation or person, or the position of an exact owner, owner table and fact
 * combination.
 */
using VELBELIO.Data.DB;
using System;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbMediaLinkSortedByOwnerList : IDisposable
    {
        int Count { get; }

        /// <summary>
        /// The result is nullable, so an index can yield no data.
        /// </summary>
        MediaLinkData? GetDataByIndex(int index);

        Task Update();

        int FindFirstFactIndex(int factId);

        int FindFirstCitationIndex(int citationId);

        int FindFirstPersonIndex(int personId);

        int FindIndex(int ownerId, int ownerTableId, int factId);
    }
}
