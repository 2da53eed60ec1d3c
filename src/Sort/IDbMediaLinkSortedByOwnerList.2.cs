/*
 * Disposable, index-addressed list of MediaLinkData. Its lookups return the first index for a
 * fact, citation or person id, or the index for an owner id, owner table id and fact id. Update
 * runs asynchronously.
 */
using System;
using System.Threading.Tasks;
using VELBELIO.Data.DB.DataProviders;
using VELBELIO.Data.DB.DataProviders.VELBELIO2020;
using static VELBELIO.Data.DB.DataProviders.SortedListImpl<MediaLinkData>;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IDbMediaLinkSortedByOwnerList : IDisposable
    {
        int Count { get; }
        MediaLinkData? GetDataByIndex(int index);
        Task Update();
        int FindFirstFactIndex(int factId);
        int FindFirstCitationIndex(int citationId);
        int FindFirstPersonIndex(int personId);
        int FindIndex(int ownerId, int ownerTableId, int factId);
    }
}
