/*
 * Forwards undo-data storage to an IUndoProvider. SaveUndoDataObject stores a column dictionary
 * under a manager ID and returns the provider's long result. ReadUndoDataObject fetches by manager
 * and object ID, optionally deleting the data after reading it.
 */
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
  public class DbUndoManager : IDbUndoManager
  {
    private readonly IUndoProvider _undoProvider;

    public DbUndoManager(IUndoProvider undoProvider)
    {
      _undoProvider = undoProvider;
    }


    public long SaveUndoDataObject(long objectManagerId, IDictionary<string, object> objectData)
    {
      return _undoProvider.SaveUndoDataObject(objectManagerId, objectData);
    }

    public IDictionary<string, object> ReadUndoDataObject(long objectManagerId, long objectId, bool deleteAfterRead)
    {
      return _undoProvider.ReadUndoDataObject(objectManagerId, objectId, deleteAfterRead);
    }
  }
}
