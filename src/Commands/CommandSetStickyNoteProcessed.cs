/*
 * Sets a sticky note's processing status to completed and, on undo, sets it back to pending. If
 * the record is gone by then, undo recreates it from a saved field snapshot. The command is kept
 * out of history and fires no events.
 */
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared.Commands;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandSetStickyNoteProcessed : VelbelioHistoryCommand
    {
        private IDictionary<string, object> _dataDict;

        public CommandSetStickyNoteProcessed(IDbStickyNoteManager manager, IDictionary<string, object> newData)
            : base(manager)
        {
            IsHistoryCommand = false;
            ObjectId = newData["ID"].ToInt32();
            _dataDict = new Dictionary<string, object>(newData);
            // Both logged values are serialized from null rather than from the note's fields, and
            // they are fixed at construction.
            NewValues = SerializeDictionary(null);
            OldValues = SerializeDictionary(null);
        }

        public override int ObjectId { get; }

        protected override string NewValues { get; }

        protected override string OldValues { get; }

        protected override void DoExecute()
        {
            // Execute sets ProcessingStatus to Completed. It snapshots, logs and saves the
            // record.
            if (DbDataManager.GetDataObject(ObjectId) is NextDbRecord obj && obj.DataObject != null)
            {
                // This snapshot is taken before the status changes, and undo reinserts it if the
                // record later disappears.
                _dataDict = obj.AsDictionary();
                obj.DataObject["ProcessingStatus"] = (int)ProcessingStatus.Completed;
                base.DoExecute();
                obj.Save();
            }
        }

        protected override void DoUnexecute()
        {
            if (DbDataManager.GetDataObject(ObjectId) is NextDbRecord obj && obj.DataObject != null)
            {
                _dataDict = obj.AsDictionary();
                obj.DataObject["ProcessingStatus"] = (int)eStickyNoteProcessingStatus.Pending;
                base.DoUnexecute();
                // Undo saves without updating the timestamp, unlike the Save used by execute.
                obj.SaveWithoutTimeStamp();
            }
            else 
            {
                // With no record to restore, the last snapshot is inserted with pending status; if
                // execute never found the record, the constructor's copy of newData is used
                // instead.
                _dataDict["ProcessingStatus"] = (int)eStickyNoteProcessingStatus.Pending;
                DbDataManager.InsertDataObject(_dataDict);
                base.DoUnexecute();
            }
        }

        public override EventsToFire EventsToFireAfterExecute => EventsToFire.None;
        public override EventsToFire EventsToFireAfterUnexecute => EventsToFire.None;
    }
}
