using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Places (the Place table).</summary>
    public class SQLitePlaceProvider : SQLiteDataObjectProvider, IPlaceProvider, IPlaceProviderForReports
    {
        public SQLitePlaceProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Place).Table)
        {
        }

        #region Pending

        public IEnumerable<long> GetAllIDs()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPlacesAssociatedWithPerson(int personId)
        {
            throw new NotImplementedException();
        }

        public bool PersonHasAssociatedPlaces(int personId)
        {
            throw new NotImplementedException();
        }

        public IList<string> GetAllPlaceNames()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<(long ID, string Name, IEnumerable<long> FactIds, long TotalUsageCount, string PlaceCoordinates, string PlaceOwnerName, bool HasUnknown)> GetPlaceDataForPlaceUsageReport(IEnumerable<long> personIds)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
