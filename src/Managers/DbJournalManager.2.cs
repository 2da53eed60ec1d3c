/*
 * Implements IDbJournalManager with only a parameterless constructor and no state.
 */
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
	internal class DbJournalManager : IDbJournalManager
	{
		public DbJournalManager()
		{
		}
	}
}
