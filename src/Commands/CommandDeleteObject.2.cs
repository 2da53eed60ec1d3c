/*
 * Undoable delete that mirrors the insert command: execute removes the record whose int ID is at
 * index 0 of the values array, and undo inserts that same array again.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandDeleteObject : VELBELIOCommand
	{
		private IDbDataManager _manager;
		private object[] _data;

		public CommandDeleteObject(IDbDataManager manager, object[] data)
		{
			_manager = manager;
			_data = data;
		}

		protected override void DoExecute()
		{
			// A missing record is skipped without error.
			IDbDataObject existing = _manager.GetDataObject((int)_data[0]);
			if (existing != null)
			{
				_manager.RemoveDataObject(existing);
			}
		}

		protected override void DoUnexecute()
		{
			_manager.InsertDataObject(_data);
		}

		public override string ToString()
		{
			return GetType().Name + " " + _manager.GetType().Name;
		}
	}
}
