using System.Collections.Generic;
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
        }

        protected override void DeleteRow()
        {
            _provider.DeleteRow(RowId);
        }

        /// <summary>Marks the row removed from the table without touching the table (its insert was rolled back).</summary>
        internal void MarkDeleted()
        {
            State = DataObjectState.Deleted;
        }
    }
}
