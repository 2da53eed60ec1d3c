/*
 * Undoable edit: execute loads the record by oldData[0] and saves newData onto it, and undo loads
 * by newData[0] and saves oldData back.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandEditObject : VELBELIOCommand
	{
		private IDbDataManager _manager;
		private object[] _oldData;
		private object[] _newData;

		public CommandEditObject(IDbDataManager manager, object[] oldData, object[] newData)
		{
			_manager = manager;
			_oldData = oldData;
			_newData = newData;
		}

		protected override void DoExecute()
		{
			// Both arrays must carry the same ID at index 0, because each direction looks the
			// record up with a different array.
			IDbDataObject target = _manager.GetDataObject((int)_oldData[0]);
			target.Data = _newData;
			target.Save();
		}

		protected override void DoUnexecute()
		{
			IDbDataObject target = _manager.GetDataObject((int)_newData[0]);
			target.Data = _oldData;
			target.Save();
		}

		public override string ToString()
		{
			return GetType().Name + " " + _manager.GetType().Name;
		}
	}
}
