/*
 * History command whose object ID and old and new JSON values are fixed at construction; the base
 * class's ToStubCommand builds these as frozen copies of live commands.
 */
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Commands
{
	public class StubHistoryCommand : VelbelioHistoryCommand
	{
		internal StubHistoryCommand(IDbDataManager manager, IDataObject changeCommandDataObject, int objectId, string newValues, string oldValues)
			: base(manager, changeCommandDataObject)
		{
			this.ObjectId = objectId;
			this.NewValues = newValues;
			this.OldValues = oldValues;
		}

		public override int ObjectId
		{
			get;
		}

		protected override string NewValues
		{
			get;
		}

		protected override string OldValues
		{
			get;
		}
	}
}
