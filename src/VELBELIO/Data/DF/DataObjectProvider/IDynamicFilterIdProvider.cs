using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>
    /// Provider of the person lists of the dynamic filters: rows of (filter id, PersonID, color index).
    /// </summary>
    public interface IDynamicFilterIdProvider : IDataObjectProvider
    {
        /// <summary>(PersonID, color index) of each person of the filter.</summary>
        IEnumerable<Tuple<long, long>> PersonsWithColorIndex(long filterId);
        long GetCount(long filterId);
        long GetCount(long filterId, int colorIndex);
        void DeleteAllRecords(long filterId, bool colored);
        void InsertPersonGroupListWithColorIndex(long filterId, bool colored, IEnumerable<Tuple<long, long>> personsWithColorIndex);
        void UpdatePersonGroupListWithColorIndex(long filterId, bool colored, IEnumerable<Tuple<long, long>> personsWithColorIndex);
        void GroupColorSet(long filterId);
        void GroupColorRemoved(long filterId);
    }
}
