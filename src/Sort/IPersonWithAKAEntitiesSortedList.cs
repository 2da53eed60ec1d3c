/*
 * Extends the person list with AKA rows: it can test whether an index holds one, refresh one by
 * id, and find a person's index, with AKA rows included by default.
 */
using VELBELIO.Data.DB;
using VELBELIO.Shared;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.NextDB.Sort
{
    public interface IPersonWithAKAEntitiesSortedList : IDbUpdatablePersonSortedList
    {
        bool IsAKARecord(int index);
        void UpdateAKARecord(int akaRecordID);
        int GetIndexByPersonId(int objectId, bool considerAka = true);
    }
}
