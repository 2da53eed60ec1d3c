using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using static VELBELIO.Data.NextDB.NextDbUtil;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>Interface Deleted database manager</summary>
	public interface IDbDeletedManager : IDbDataManager
	{
		IDeletedProvider DeletedProvider { get; }

		/// <summary>
		/// Deletions by date range or by sync version range, matching the two change queries of
		/// IVelbelioDatabaseNext.
		/// </summary>
		ICollection<DataChangeEntry> GetDeletesBetweenDate(DateTime begin, DateTime end);
		
		ICollection<DataChangeEntry> GetDeletesBetweenSyncVersion(long begin, long end);

		/// <summary>
		/// Paired with ResetCustomDefaultDateTimeForDeleteDate.
		/// </summary>
		void SetCustomDefaultDateTimeForDeleteDate(DateTime defaultDateTime);

		void ResetCustomDefaultDateTimeForDeleteDate();
		
		/// <summary>
		/// The deleted item id is a string here, while most other ids are int.
		/// </summary>
		string GetTitleFromDeletedItem(string deletedItemId, TableID itemType);
	}
}
