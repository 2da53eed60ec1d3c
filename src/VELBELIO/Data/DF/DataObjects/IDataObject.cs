using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjects
{
    /// <summary>
    /// One table row, addressed by column name (or by position in projection rows). Writes are kept
    /// as pending changes until Save; Save and Remove throw DataIsNotAvailableException on failure.
    /// </summary>
    public interface IDataObject : IReadonlyDataObject
    {
        object this[string key] { get; set; }

        /// <summary>
        /// Value at a position; projection rows (query results) are read this way.
        /// </summary>
        object this[int index] { get; }

        /// <summary>
        /// The same row, for the Fields["Column"] access style.
        /// </summary>
        IDataObject Fields { get; }

        int KeysCount { get; }

        /// <summary>
        /// Column name at the given position; position i is column i of the table layout.
        /// </summary>
        string KeyForIndex(int index);

        bool TryGetValue(string key, out object value);

        bool HasChanges { get; }

        IEnumerable<string> GetKeysOfChangedValues();

        DataObjectState State { get; }

        /// <summary>
        /// Whether the provider keeps track of this row's unsaved changes (off while importing in direct access mode).
        /// </summary>
        bool IsTrackUnsavedChangesEnable { get; set; }

        void Save();

        void Remove();
    }
}
