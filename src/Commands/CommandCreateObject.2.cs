/*
 * Undoable insert: execute adds a row through the data manager, and undo removes the row whose ID
 * sits at index 0 of the values array.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandCreateObject : VELBELIOCommand
	{
		private IDbDataManager _manager;
		private object[] _data;

		public CommandCreateObject(IDbDataManager manager, object[] data)
		{
			_manager = manager;
			_data = data;
		}

		protected override void DoExecute()
		{
			IDbDataObject created = _manager.InsertDataObject(_data);
			// Overwrites slot 0 of the caller's array, which is shared by reference, with the
			// assigned ID; undo reads it back from there.
			_data[0] = created.ID;
		}

		protected override void DoUnexecute()
		{
			IDbDataObject existing = _manager.GetDataObject((int)_data[0]);
			if (existing != null)
			{
				_manager.RemoveDataObject(existing);
			}
		}

		public override string ToString()
		{
			return GetType().Name + " " + _manager.GetType().Name;
		}
	}
}
