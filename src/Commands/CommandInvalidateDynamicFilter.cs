/*
 * Marks a dynamic filter's stored result set as not ready and queues the filter for recomputation,
 * as a history command. Execute and undo do the same work: they clear ResultSetIsReady, save and
 * queue the filter. They differ only in whether the log entry is written or removed.
 * RegisterCommand attaches a new command to the current command boundary.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandInvalidateDynamicFilter : VelbelioHistoryCommand
    {
        private int _objectId;
        private readonly IDbDynamicFilterManager _dbDynamicFilterManager;
        private string _values;

        public CommandInvalidateDynamicFilter(IDbDynamicFilterManager manager, int filterId, IDataObject changeCommandDataObject = null) : base(manager, changeCommandDataObject)
        {
            _dbDynamicFilterManager = manager;
            _objectId = filterId;
        }

        public override int ObjectId => _objectId;

        /// <summary>
        /// Old and new values are the same JSON text, built once on first use; for filter 7 it is
        /// {"ID":7,"ResultSetIsReady":false}.
        /// </summary>
        protected override string NewValues => Values;

        protected override string OldValues => Values;

        protected override void DoExecute()
        {
            if (DbDataManager.GetDataObject(_objectId) is NextDbRecord obj && obj.DataObject != null)
            {
                obj.DataObject["ResultSetIsReady"] = null;
                base.DoExecute();
                obj.Save();
                _dbDynamicFilterManager.AddFilterToUpdate(_objectId);
            }
        }

        protected override void DoUnexecute()
        {
            if (DbDataManager.GetDataObject(_objectId) is NextDbRecord obj && obj.DataObject != null)
            {
                obj.DataObject["ResultSetIsReady"] = null;
                obj.Save();
                base.DoUnexecute();
                _dbDynamicFilterManager.AddFilterToUpdate(_objectId);
            }
        }

        public static void RegisterCommand(IDbDynamicFilterManager dataManager, int objectId)
        {
            // Registration is skipped silently in any of these cases: an ID below 1, no open
            // boundary, a boundary that is executing, or a null manager.
            if (objectId < 1)
                return;

            var commandBoundaryCurrent = CommandBoundary.Current;
            if (commandBoundaryCurrent == null || commandBoundaryCurrent.Executing || dataManager == null)
                return;

            var command = new CommandInvalidateDynamicFilter(dataManager, objectId);
            // The log row is saved as soon as the command is added.
            commandBoundaryCurrent.Add(command);
            command.GenerateChangeLog();
        }

        private string Values => _values ?? (_values = GenerateValues());

        private string GenerateValues()
        {
            var dict = new Dictionary<string, object>()
            {
                { "ID", _objectId },
                { "ResultSetIsReady", false }
            };

            return JsonConvert.SerializeObject(dict);
        }
    }
}
