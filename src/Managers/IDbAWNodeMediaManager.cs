using System.Collections.Generic;
using static VELBELIO.Data.NextDB.NextDbUtil;
using VELBELIO.Data.DB;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary> DbAWNode + MediaFile junction manager </summary>
  public interface IDbAWNodeMediaManager :IDbDataManager
	{
		/// <summary>
		/// nodeId is nullable here, while GetNodeMedia takes a plain int id.
		/// </summary>
		IDbAWNodeMedia CreateAWNodeMedia(long? nodeId, string fileName);

		/// <summary>
		/// Collection of DbAWNodeMedia objects
		/// by node id
		/// </summary>
		/// <param name="nodeId"></param>
		/// <returns></returns>
		IList<IDbAWNodeMedia> GetNodeMedia(int nodeId);
	}  
}
