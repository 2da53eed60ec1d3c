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
        /// <summary>
        /// Each row is an unnamed seven-field tuple that callers read by position. Reordering or
        /// retyping a field breaks every consumer.
        /// </summary>
        IEnumerable<(int, string, IEnumerable<int>, int, string, string, bool)> GetPlaceDataForPlaceUsageReport(IEnumerable<int> personIds);
    }
}
