using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// One row of a table read through SQLiteDataObjectProvider: its values by column position,
    /// pending changes until Save, which updates only the changed columns of the stored row.
    /// Rows of a table without an ID column are identified by their SQLite row id.
    /// </summary>
    public class SQLiteDataObject : DataObject, IDataObject
    {
        private readonly SQLiteDataObjectProvider _provider;

        internal SQLiteDataObject(SQLiteDataObjectProvider provider, DataObjectMetaData metaData, object[] values, long rowId)
            : base(metaData, values, DataObjectState.Added)
        {
            _provider = provider;
            RowId = rowId;
            IsTrackUnsavedChangesEnable = !provider.CreateObjectWithDirectAccessMode;
        }

        /// <summary>The SQLite row id; equal to ID in tables that have an ID column.</summary>
        public long RowId { get; }

        long IReadonlyDataObject.ID => MetaData.IndexOf("ID") < 0 ? RowId : ID;

        protected override void WriteChanges(IDictionary<string, object> changes)
        {
            _provider.UpdateRow(RowId, changes);
            _provider.Storage.NoteWritten(this);
        }

        protected override void DeleteRow()
        {
            _provider.DeleteRow(RowId);
        }

        /// <summary>Takes the row's values back from the table after a rollback; a row whose insert was rolled back is marked deleted.</summary>
        internal void Reload()
        {
            IDataObject stored = _provider.GetObject(RowId, MetaData.Columns.ToArray());
            if (stored == null)
            {
                State = DataObjectState.Deleted;
            }
            else
            {
                SetStoredValues(stored);
            }
        }
    }
}
