using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Keeps row snapshots for undo, per object manager.</summary>
    public interface IUndoProvider
    {
        /// <summary>Stores the values and returns the id to read them back with.</summary>
        long SaveUndoDataObject(long objectManagerId, IDictionary<string, object> objectData);
        IDictionary<string, object> ReadUndoDataObject(long objectManagerId, long objectId, bool deleteAfterRead);
    }
}
