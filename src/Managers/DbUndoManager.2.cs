/*
 * Pass-through that stores and reads undo data for objects, keyed by object manager ID, through
 * the undo provider.
 */
using System.Collections.Generic;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DB;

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

		/// <summary>
		/// deleteAfterRead is passed on unchanged, so the caller can consume the data in the same
		/// read.
		/// </summary>
		public IDictionary<string, object> ReadUndoDataObject(long objectManagerId, long objectId, bool deleteAfterRead)
		{
			return _undoProvider.ReadUndoDataObject(objectManagerId, objectId, deleteAfterRead);
		}
	}
}
