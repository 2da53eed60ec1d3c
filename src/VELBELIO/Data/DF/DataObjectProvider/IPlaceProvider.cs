/*
 * Extends the table provider with place lookups: all ids, the places tied to one person, a check
 * for any, and all place names.
 */
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Place table.</summary>
    public interface IPlaceProvider : IDataObjectProvider
    {
        IEnumerable<long> GetAllIDs();
        IEnumerable<long> GetPlacesAssociatedWithPerson(int personId);
        bool PersonHasAssociatedPlaces(int personId);
        IList<string> GetAllPlaceNames();
    }
}
