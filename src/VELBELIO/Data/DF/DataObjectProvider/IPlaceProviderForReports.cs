using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Place queries for reports, offered by place providers that support them.</summary>
    public interface IPlaceProviderForReports
    {
        IEnumerable<(long ID, string Name, IEnumerable<long> FactIds, long TotalUsageCount, string PlaceCoordinates, string PlaceOwnerName, bool HasUnknown)>
            GetPlaceDataForPlaceUsageReport(IEnumerable<long> personIds);
    }
}
