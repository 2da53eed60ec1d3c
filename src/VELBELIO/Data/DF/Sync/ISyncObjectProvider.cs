using System.Collections.Generic;

namespace VELBELIO.Data.DF.Sync
{
    /// <summary>Sync view of one table: which rows were created between two sync versions.</summary>
    public interface ISyncObjectProvider
    {
        /// <summary>Ids of the rows created in the sync versions (begin, end].</summary>
        IEnumerable<long> GetCreatedObjectsIdBetweenSyncVersions(long begin, long end);
    }
}
