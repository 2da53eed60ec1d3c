using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Values of deleted records kept so an undo can insert them again (the UndoData table),
    /// stored as the change log stores values and found by table id and the record's ID.
    /// </summary>
    public class SQLiteUndoProvider : IUndoProvider
    {
        private readonly SQLiteStorage _storage;

        public SQLiteUndoProvider(SQLiteStorage storage)
        {
            _storage = storage;
        }

        /// <summary>Stores the values (replacing an older copy for the same record) and returns the id of the stored copy.</summary>
        public long SaveUndoDataObject(long objectManagerId, IDictionary<string, object> objectData)
        {
            object id;
            long objectId = objectData != null && objectData.TryGetValue("ID", out id) ? id.ToInt64() : 0;
            string data = DataObjectDictionarySerializer.SerializeDictionary(NextDbUtil.GetTableName((int)objectManagerId), objectData);
            _storage.ExecuteNonQuery("DELETE FROM UndoData WHERE ObjectManagerID = ? AND ObjectID = ?", objectManagerId, objectId);
            return _storage.Insert("INSERT INTO UndoData (ObjectManagerID, ObjectID, Data) VALUES (?, ?, ?)", objectManagerId, objectId, data);
        }

        /// <summary>The stored values of the record; null when none are kept.</summary>
        public IDictionary<string, object> ReadUndoDataObject(long objectManagerId, long objectId, bool deleteAfterRead)
        {
            List<object[]> rows = _storage.QueryRows("SELECT ID, Data FROM UndoData WHERE ObjectManagerID = ? AND ObjectID = ? ORDER BY ID DESC LIMIT 1",
                objectManagerId, objectId);
            if (rows.Count == 0)
            {
                return null;
            }
            if (deleteAfterRead)
            {
                _storage.ExecuteNonQuery("DELETE FROM UndoData WHERE ID = ?", rows[0][0]);
            }
            return DataObjectDictionarySerializer.DeserializeDictionary(NextDbUtil.GetTableName((int)objectManagerId), rows[0][1] as string);
        }
    }
}
