/*
 * Changes which person is current in the settings, as an undoable command kept out of history. The
 * CurrentPerson setting record, with StringValue replaced by the new person, is logged as the new
 * values. The record as it stood is logged as the old values.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;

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

        public CommandSetCurrentPerson(PersonID newValue, PersonID oldValue, IDbSettingsManager dataManager) : base(dataManager)
        {
            IsHistoryCommand = false;

            _oldPerson = oldValue;
            _newPerson = newValue;
            _dataManager = dataManager;
            var objectData = _dataManager.Get("CurrentPerson");
            // A missing CurrentPerson setting is first created with a null value, so the command
            // has a record ID to log against.
            if (objectData == null)
            {
                _dataManager.SetValue("CurrentPerson", null);
                objectData = _dataManager.Get("CurrentPerson");
            }

            _objectId = objectData.ID;
            // A record that is not a NextDbRecord yields empty dictionaries, so the new values
            // then hold only StringValue.
            _oldChanges = (objectData as NextDbRecord)?.DataObject.AsDictionary() ?? new Dictionary<string, object>();
            _newChanges = (objectData as NextDbRecord)?.DataObject.AsDictionary() ?? new Dictionary<string, object>();
            _newChanges["StringValue"] = _newPerson;
        }

        public override int ObjectId => _objectId;
        protected override string NewValues => SerializeDictionary(_newChanges);

        protected override string OldValues => SerializeDictionary(_oldChanges);

        protected override void DoExecute()
        {
            // Execute logs before switching the person; undo switches back before removing the log
            // entry.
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
