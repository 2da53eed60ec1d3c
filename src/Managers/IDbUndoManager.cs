/*
 * Declares saving object data for undo as a name-value dictionary that gets a long id, and reading
 * it back with optional deletion.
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
