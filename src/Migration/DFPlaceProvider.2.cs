/*
 * Exposes an injected place manager through IDFProvider, whose GetCount just returns that
 * manager's ObjectsCount.
 */
using TaldaTor.Shared.Migration;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Migration
{
	public class DFPlaceProvider : IDFProvider
	{
		private IDbPlaceManager _placeManager;
		public DFPlaceProvider( IDbPlaceManager placeManager )
		{
			_placeManager = placeManager;
		}

		public long GetCount()
		{
			return _placeManager.ObjectsCount;
		}
	}
}
