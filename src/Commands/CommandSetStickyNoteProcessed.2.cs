/*
 * History command that marks one sticky note processed and undoes it. Execute keeps the record's
 * current fields, sets IsProcessed and saves. Undo clears IsProcessed on the stored record, or,
 * when no record is found, inserts the last kept fields again as a detached, unprocessed note.
 */
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.DF.Utils;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandSetStickyNoteProcessed : VelbelioHistoryCommand
	{
		private IDictionary<string, object> _dataDict;

		public CommandSetStickyNoteProcessed(
			IDbStickyNoteManager manager,
			IDictionary<string, object> newData)
			: base(manager)
		{
			IsHistoryCommand = false;
			ObjectId = newData["ID"].ToInt32();
			// Copy of the caller's data; it is what undo reinserts if execute never found a stored
			// record.
			_dataDict = new Dictionary<string, object>(newData);
			NewValues = SerializeDictionary(null);
			OldValues = SerializeDictionary(null);
		}

		public override int ObjectId { get; }

		protected override string NewValues { get; }

		protected override string OldValues { get; }

		protected override void DoExecute()
		{
			var sn = DbDataManager.GetDataObject(ObjectId) as NextDbRecord;
			if (sn?.DataObject != null)
			{
				_dataDict = sn?.AsDictionary();
				sn.DataObject["IsProcessed"] = true;
				base.DoExecute();
				sn.Save();
			}
		}

		protected override void DoUnexecute()
		{
			var sn = DbDataManager.GetDataObject(ObjectId) as NextDbRecord;
			if (sn?.DataObject != null)
			{
				_dataDict = sn?.AsDictionary();
				// A note already flagged deleted is also marked detached when it goes back to
				// unprocessed.
				if (sn.DataObject["IsDeleted"].ToBool())
				{
					sn.DataObject["IsDetached"] = true;
				}

				sn.DataObject["IsProcessed"] = false;
				base.DoUnexecute();
				// Undo saves without a timestamp update, unlike execute, which uses Save.
				sn.SaveWithoutTimeStamp();
			}
			else
			{
				_dataDict["IsDetached"] = true;
				_dataDict["IsProcessed"] = false;
				DbDataManager.InsertDataObject(_dataDict);
				base.DoUnexecute();
			}
		}
		
		public override EventsToFire EventsToFireAfterExecute
		{
			get { return EventsToFire.ChangeLog; }
		}

		public override EventsToFire EventsToFireAfterUnexecute
		{
			get { return EventsToFire.ChangeLog; }
		}
	}
}
