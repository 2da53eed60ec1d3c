/*
 * Records and applies the invalidation of one dynamic filter record as a history command. Execute
 * and undo both clear the record's ResultSetIsReady field, save it and register the filter for
 * update with the filter manager, so the result is rebuilt whichever way the change goes. They
 * differ only in whether the base class writes or removes the change-log entry. RegisterCommand is
 * the entry point that attaches such a command to the active command boundary.
 */
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using VELBELIO.Data.DF.DataObjects;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandInvalidateDynamicFilter : VelbelioHistoryCommand
	{
		private int _objectId;
		private readonly IDbDynamicFilterManager _dbDynamicFilterManager;
		private string _values;

		public CommandInvalidateDynamicFilter(IDbDynamicFilterManager manager,
			int filterId,
			IDataObject changeCommandDataObject = null)
			: base(manager, changeCommandDataObject)
		{
			_dbDynamicFilterManager = manager;
			_objectId = filterId;
		}

		public override int ObjectId { get { return _objectId; } }

		protected override string NewValues
		{
			get { return Values; }
		}

		protected override string OldValues
		{
			get { return Values; }
		}

		protected override void DoExecute()
		{
			var dynamicFilter = DbDataManager.GetDataObject(_objectId) as NextDbRecord;
			if (dynamicFilter?.DataObject != null)
			{
				dynamicFilter.DataObject["ResultSetIsReady"] = null;
				base.DoExecute();
				dynamicFilter.Save();
				_dbDynamicFilterManager.AddFilterToUpdate(_objectId);
			}
		}

		protected override void DoUnexecute()
		{
			var dynamicFilter = DbDataManager.GetDataObject(_objectId) as NextDbRecord;
			if (dynamicFilter?.DataObject != null)
			{
				dynamicFilter.DataObject["ResultSetIsReady"] = null;
				dynamicFilter.Save();

				base.DoUnexecute();

				_dbDynamicFilterManager.AddFilterToUpdate(_objectId);
			}
		}

		public static void RegisterCommand(IDbDynamicFilterManager dataManager, int objectId)
		{
			// IDs below 1 are ignored, so 0 or a negative ID never creates a command.
			if (objectId < 1)
			{
				return;
			}

			var commandBoundary = CommandBoundary.Current;
			// The command is added only while a boundary is open and not itself executing, and its
			// change-log entry is written at once rather than on execute.
			if (commandBoundary != null && !commandBoundary.Executing && dataManager != null)
			{
				var command = new CommandInvalidateDynamicFilter(dataManager, objectId);
				commandBoundary.Add(command);
				command.GenerateChangeLog();
			}
		}

		string Values
		{
			get
			{
				// NewValues and OldValues share this one cached JSON; filter 7 gives
				// {"ID":7,"ResultSetIsReady":false}.
				return _values ?? (_values = GenerateValues());
			}
		}

		string GenerateValues()
		{
			var coll = new Dictionary<string, object>
			{
				{"ID", _objectId},
				{"ResultSetIsReady", false}
			};

			return JsonConvert.SerializeObject(coll);
		}

	}
}
