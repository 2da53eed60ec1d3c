/*
 * Records an object deletion as an undoable history command, keeping the record's fields in the
 * undo manager so it can be reinserted. The constructor saves the supplied dictionary at once.
 * DoExecute saves a fresh snapshot of the stored record, including a dynamic filter's Persons,
 * just before removing it. OldValues reads the snapshot back with its last argument false, and
 * DoUnexecute reads it with true and reinserts it. NewValues serializes nothing, and history is
 * not tracked for the HistoryList table.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DF.DataObjects;  
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandDeleteObject : VelbelioHistoryCommand
    {
        private readonly IDbUndoManager _dbUndoManager;
        private readonly int _objectId;

        public CommandDeleteObject(IDbDataManager manager, IDictionary<string, object> dataDictionary, 
            IDbUndoManager dbUndoManager, IDataObject changeCommandDataObject = null) : 
            base(manager, changeCommandDataObject)
        {
            // The dictionary must contain ID, because the indexer throws otherwise.
            _objectId = dataDictionary["ID"].ToInt32();
            _dbUndoManager = dbUndoManager;
            // Saving at construction gives OldValues data even before the command has executed.
            _dbUndoManager.SaveUndoDataObject(this.TableId, dataDictionary);

            if (TableId == (int)NextDbUtil.TableID.HistoryList) {
                // Its not necassary to track history for SoftwareVendorTableID in History
                IsHistoryCommand = false;
            }
        }

        public override int ObjectId
        {
            get { return _objectId; }
        }

        protected override String NewValues
        {
            get
            {
                return SerializeDictionary(null);
            }
        }

        protected override String OldValues
        {
            get
            {
                return SerializeDictionary(_dbUndoManager.ReadUndoDataObject(TableId, ObjectId, false));
            }
        }

        protected override IDictionary<String, Object> ApplyExceptions(IDictionary<String, Object> dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }

            switch (TableId)
            {
                //remove thumbnail
                case 13:
                    Dictionary<string, object> localDictionary = new Dictionary<string, object>(dictionary);
                    localDictionary.Remove("Thumbnail");
                    return base.ApplyExceptions(localDictionary);
                default:
                    return base.ApplyExceptions(dictionary);
            }
        }

        protected override void DoExecute()
        {
            IDbDataObject objectToRemove = DbDataManager.GetDataObject(_objectId);
            // Only a NextDbRecord yields a dictionary, so for any other record type nothing is
            // saved or removed, but the base execute still runs.
            var dictionary = (objectToRemove as NextDbRecord)?.AsDictionary();
            if (objectToRemove != null && dictionary != null)
            {
                if (DbDataManager is IDbDynamicFilterManager)
                {
                    var filter = objectToRemove as IDbDynamicFilter;
                    if (filter != null)
                    {
                        // The filter's persons go into the snapshot so that the dictionary read
                        // back by undo carries them as well.
                        dictionary["Persons"] = filter.Persons;
                    }
                }
                // Saves the state as stored just before removal, keyed under this table.
                _dbUndoManager.SaveUndoDataObject(this.TableId, dictionary);
                DbDataManager.RemoveDataObject(objectToRemove);
            }

            base.DoExecute();
        }

        protected override void DoUnexecute()
        {
            // Reinsertion uses the dictionary saved for this table and object ID.
            var dictionary = _dbUndoManager.ReadUndoDataObject(TableId, ObjectId, true);

            DbDataManager.InsertDataObject(dictionary);
 
            base.DoUnexecute();
        }
    }
}
