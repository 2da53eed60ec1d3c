/*
 * Records an edit to one database record as an undoable history command. When both dictionaries
 * carry the same ID, the constructor keeps only the fields that differ plus forced keys; otherwise
 * it keeps both dictionaries whole. Execute writes the new values into the loaded record, logs
 * through the base class and saves. Undo writes the old values back, saves and removes the log
 * entry. The same exception filtering decides both HasChanges and what is serialized into the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using Newtonsoft.Json;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandEditObject: VelbelioHistoryCommand
    {
        /// <summary>
        /// Copied into both change sets even when unchanged, so the logged values carry the
        /// record's ID.
        /// </summary>
        private static readonly string[] _forcedKeys = new[]
        {
            "ID"
        };

        /// <summary>
        /// Settings also force Name, so a logged settings edit names the setting it touched.
        /// </summary>
        private static readonly string[] _forcedSettingKeys = new[]
        {
            "ID", "Name"
        };

        /// <summary>
        /// Stays 0 on the whole-copy path, because only the matched-ID path assigns it.
        /// </summary>
        private readonly int _objectId;
        private readonly IDictionary<string, object> _newChanges = new Dictionary<string, object>();
        private readonly IDictionary<string, object> _oldChanges = new Dictionary<string, object>();

        public CommandEditObject(IDbDataManager manager, IDictionary<string, object> oldData, IDictionary<string, object> newData, IDataObject changeCommandDataObject = null) : base(manager, changeCommandDataObject)
        {
            // Edits to the Person table are still carried out, but they are not marked as history
            // commands.
            if (TableId == (int)NextDBTable.Person)
            {
                IsHistoryCommand = false;
            }

            // The diff path needs equal field counts and the same numeric ID on both sides; a
            // record without an ID falls to the whole-copy branch.
            if (oldData.Count == newData.Count && oldData.ContainsKey("ID") && newData.ContainsKey("ID") &&
                 oldData["ID"].ToInt32().Equals(newData["ID"].ToInt32()))
            {
                var forcedKeys = _forcedKeys;
                if (TableId == (int)NextDBTable.Setting)
                {
                    // When Name is absent, the history flag keeps its earlier value.
                    if (newData.TryGetValue("Name", out object name) && VELBELIO.Shared.Utils.IsSettingShouldBeIgnoredInChangeLog(name as string))
                    {
                        IsHistoryCommand = false;
                    }
                    forcedKeys = _forcedSettingKeys; 
                }
                ExtractChanges(oldData, newData, forcedKeys);
                _objectId = oldData["ID"].ToInt32();
            }
            else
            {
                // Both dictionaries are copied, so later changes to the caller's dictionaries do
                // not alter the command.
                _oldChanges = new Dictionary<string, object>(oldData);
                _newChanges = new Dictionary<string, object>(newData);
            }
        }

        public override int ObjectId => _objectId;

        /// <summary>
        /// For a source citation that only changed ModifiedTime or Thumbnail, this is false.
        /// </summary>
        public bool HasChanges =>
            ApplyExceptions(_oldChanges).Any(x => x.Key != "ID") || ApplyExceptions(_newChanges).Any(x => x.Key != "ID");

        protected override string NewValues => SerializeDictionary(_newChanges);

        protected override string OldValues => SerializeDictionary(_oldChanges);

        protected override void DoExecute()
        {
            // A missing record, or one without a data object, makes execute do nothing and write
            // no log entry.
            if (DbDataManager.GetDataObject(_objectId) is NextDbRecord obj && obj.DataObject != null)
            {
                ApplyChangesToDataObject(obj, _newChanges);
                base.DoExecute();
                obj.Save();
            }
        }

        protected override void DoUnexecute()
        {
            var obj = DbDataManager.GetDataObject(_objectId) as NextDbRecord;
            if (obj?.DataObject != null)
            {
                ApplyChangesToDataObject(obj, _oldChanges);
                obj.Save();
                base.DoUnexecute();
            }
            else
            {
                // Undo of a record that no longer exists throws, while execute in the same case is
                // skipped.
                throw new ArgumentException(
                    $"Command trying to execute with object {_objectId} which not existed in the table.");
            }
        }

        protected override IDictionary<string, object> ApplyExceptions(IDictionary<string, object> dictionary)
        {
            if (dictionary == null)
                return null;

            // Source citations drop ModifiedTime and Thumbnail on a copy, so those fields neither
            // count toward HasChanges nor reach the serialized log.
            if (TableId == (int) NextDBTable.SourceCitation)
            {
                var exceptions = new Dictionary<string, object>(dictionary);
                exceptions.Remove("ModifiedTime");
                exceptions.Remove("Thumbnail");
                return base.ApplyExceptions(exceptions);
            }

            return base.ApplyExceptions(dictionary);
        }

        private static void ApplyChangesToDataObject(NextDbRecord obj, IDictionary<string, object> changes)
        {
            foreach (var kvp in changes.Where(item => item.Key != "Persons"))
            {
                obj.DataObject[kvp.Key] = kvp.Value;
            }

            // Persons is applied only to records that implement IDbDynamicFilter; a value that is
            // not a sequence of long pairs becomes null through the as cast.
            if (obj is IDbDynamicFilter dynamicObj && changes.TryGetValue("Persons", out var persons))
            {
                dynamicObj.Persons = persons as IEnumerable<Tuple<long, long>>;
            }
        }

        private void ExtractChanges(IDictionary<string, object> oldData, IDictionary<string, object> newData,
            IEnumerable<string> forcedKeys)
        {
            // Forced keys present in oldData are taken first, and newData must hold each of them
            // or the indexer throws.
            foreach (var forcedKey in forcedKeys)
            {
                if (oldData.ContainsKey(forcedKey))
                {
                    _oldChanges[forcedKey] = oldData[forcedKey];
                    _newChanges[forcedKey] = newData[forcedKey];
                }
            }

            // Every key of oldData must also exist in newData, or the indexer throws
            // KeyNotFoundException.
            foreach (var key in oldData.Keys)
            {
                var oldValue = oldData[key];
                var newValue = newData[key];
                // object.Equals compares boxed values, so int 5 against int 5 is unchanged, while
                // int 5 against long 5 counts as a change.
                if (!Equals(oldValue, newValue))
                {
                    // Two DateTimes that convert to the same Unix epoch value count as unchanged.
                    if (oldValue is DateTime oldDate && newValue is DateTime newDate && SQLiteDateTimeConverter.ToUnixEpochTime(oldDate) == SQLiteDateTimeConverter.ToUnixEpochTime(newDate))
                    {
                        continue;
                    }

                    _oldChanges[key] = oldValue;
                    _newChanges[key] = newValue;
                }
            }
        }
    }
}
