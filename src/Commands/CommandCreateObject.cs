/*
 * Records an object insertion as an undoable history command. The constructor keeps the caller's
 * field dictionary. DoExecute inserts it through the data manager and writes the new ID back into
 * that same dictionary, and DoUnexecute looks the object up by that ID and removes it. NewValues
 * serializes the dictionary, OldValues passes null, and ApplyExceptions drops the Thumbnail entry
 * for table 13 before the base runs. History is switched off for the HomePersonPicture setting and
 * for the HistoryList table.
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
    public class CommandCreateObject : VelbelioHistoryCommand
    {
        /// <summary>
        /// Held by reference, not copied, so the ID stored by DoExecute also appears in the
        /// caller's dictionary.
        /// </summary>
        private readonly IDictionary<string, object> _dataDictionary;

        public CommandCreateObject(IDbDataManager manager, IDictionary<string, object> dataDictionary, IDataObject 
            changeCommandDataObject = null) : 
            base(manager, changeCommandDataObject)
        { 
            _dataDictionary = dataDictionary;

            // For the Setting table the dictionary must contain a Name key; indexing it directly throws
            // otherwise.
            if (TableId == (int)NextDbUtil.TableID.Setting && _dataDictionary["Name"] as string == "HomePersonPicture")
            {
                // Its not neccessary to track history for LEAF_TABLE in History
                IsHistoryCommand = false;
            }
            // This check is separate from the Setting check above, and either one alone turns
            // history off.
            if (TableId == (int)NextDbUtil.TableID.HistoryList)
            {
                // Its not neccessary to track history for SoftwareVendorTableID in History
                IsHistoryCommand = false;
            }
        }

        /// <summary>
        /// Returns 0 before execution when no ID was supplied, and returns the inserted object's ID
        /// once DoExecute has stored it.
        /// </summary>
        public override int ObjectId
        {
            get
            {
                object objID;
                if (!_dataDictionary.TryGetValue("ID", out objID))
                {
                    return 0;
                }
                return objID.ToInt32();
            }
        }

        protected override String NewValues
        {
            get
            {
                return SerializeDictionary(_dataDictionary);
            }
        }

        protected override String OldValues
        {
            get
            {
                // A created object has no earlier state, so null is serialized as the old values.
                return SerializeDictionary(null);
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
                    // Works on a copy so that the shared dictionary used for the insert keeps its
                    // Thumbnail entry.
                    Dictionary<string, object> localDictionary =new Dictionary<string, object>(dictionary);
                    localDictionary.Remove("Thumbnail");
                    return base.ApplyExceptions(localDictionary);
                default:
                    return base.ApplyExceptions(dictionary);
            }
        }


        protected override void DoExecute()
        {
            IDbDataObject objectInserted = DbDataManager.InsertDataObject(_dataDictionary);
            // ObjectId and DoUnexecute both read this key later, so undo depends on execution
            // having stored it.
            _dataDictionary["ID"] = objectInserted.ID;

            // associate filter with persons, otherwise DbDynamicFilter.Persons will throw exception as not be able to find any.
            var dynamicDFManager = DbDataManager as DbDynamicFilterManager;

            // The call runs only when the manager is a DbDynamicFilterManager; for any other
            // manager the cast yields null and the call is skipped.
            dynamicDFManager?.RefreshFilter(objectInserted.ID, false);

            base.DoExecute();
        }

        protected override void DoUnexecute()
        {
            // The dictionary indexer throws if there is no ID, which happens when DoExecute never
            // ran and the caller supplied none.
            int objectId = _dataDictionary["ID"].ToInt32();
            IDbDataObject objectToRemove = DbDataManager.GetDataObject(objectId);
            // If no object has this ID, undo stops with an ArgumentException before the base undo
            // runs.
            if (objectToRemove == null)
            {
                throw new ArgumentException($"Command trying to execute with object {objectId} which not existed in the table.");
            }
            DbDataManager.RemoveDataObject(objectToRemove);
            base.DoUnexecute();
        }
    }
}
