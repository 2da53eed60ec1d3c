/*
 * Reports the count of objects to migrate by returning the injected place manager's ObjectsCount,
 * keeping only that manager reference as state.
 */
using TaldaTor.Shared.Migration;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Migration
{
    public class DFPlaceProvider : IDFProvider
    {
        private IDbPlaceManager _placeManager;

        public DFPlaceProvider(IDbPlaceManager placeManager)
        {
            _placeManager = placeManager;
        }

        public long GetCount()
        {
            return _placeManager.ObjectsCount;
        }
    }
}
