/*
 * Saves undo data as a name-to-value dictionary under an object manager id, then reads it back by
 * object id, optionally deleting it.
 */
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbUndoManager
    {
        long SaveUndoDataObject(long objectManagerId, IDictionary<string, object> objectData);
        IDictionary<string, object> ReadUndoDataObject(long objectManagerId, long objectId, bool deleteAfterRead);
    }
}
