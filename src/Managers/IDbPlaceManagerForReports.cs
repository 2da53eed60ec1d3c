/*
 * Declares one report query. For the given person ids, it returns each place's id, name, fact ids,
 * total usage, coordinates, owner name and an unknown flag.
 */
using System.Collections;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPlaceManagerForReports
    {
        IEnumerable<(int ID, string Name, IEnumerable<int> FactIds, int TotalUsageCount, string PlaceCoordinates, string PlaceOwnerName, bool HasUnknown)> GetPlaceDataForPlaceUsageReport(IEnumerable<int> personIds);
    }
}
