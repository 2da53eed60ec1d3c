/*
 * History command that switches the settings manager's current person and logs the CurrentPerson
 * setting's values before and after. The constructor makes sure the setting record exists, reads
 * its fields into old and new dictionaries and puts the new person into StringValue of the new
 * one. Execute logs before switching, and undo switches back before removing the log entry.
 */
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using TaldaTor.Shared.Interfaces;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandSetCurrentPerson : VelbelioHistoryCommand
	{
		private readonly IDbSettingsManager _dataManager;
		private readonly IDictionary<string, object> _newChanges;
		private readonly PersonID _newPerson;
		private readonly IDictionary<string, object> _oldChanges;
		private readonly PersonID _oldPerson;
		private readonly int _objectId;

		public CommandSetCurrentPerson(PersonID newValue, PersonID oldValue, IDbSettingsManager dataManager)
			: base(dataManager)
		{
			// Reset after the base constructor set it to true, so this change is not treated as a
			// history command.
			IsHistoryCommand = false;

			_oldPerson = oldValue;
			_newPerson = newValue;
			_dataManager = dataManager;

			// A missing setting is created with a null value and read again, so settings.ID below
			// has a record to come from.
			var settings = _dataManager.Get("CurrentPerson");
			if (settings == null)
			{
				_dataManager.SetValue("CurrentPerson", null);
				settings = _dataManager.Get("CurrentPerson");
			}

			_objectId = settings.ID;

			_oldChanges = (settings as NextDbRecord)?.DataObject.AsDictionary() ?? new Dictionary<string, object>();
			_newChanges = (settings as NextDbRecord)?.DataObject.AsDictionary() ?? new Dictionary<string, object>();
            _newChanges["StringValue"] = _newPerson;
		}

		public override int ObjectId { get { return _objectId; } }

		protected override string NewValues
		{
			get { return SerializeDictionary(_newChanges); }
		}

		protected override string OldValues
		{
			get { return SerializeDictionary(_oldChanges); }
		}

		protected override void DoExecute()
		{
			base.DoExecute();
			_dataManager.CurrentPerson = (int)_newPerson;
		}

		protected override void DoUnexecute()
		{
			_dataManager.CurrentPerson = (int)_oldPerson;
			base.DoUnexecute();
		}
	}
}
