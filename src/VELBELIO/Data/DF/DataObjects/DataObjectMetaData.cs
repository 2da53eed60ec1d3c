using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjects
{
    /// <summary>
    /// Column layout of the rows a DataObject holds: the table name and the ordered column names.
    /// </summary>
    public class DataObjectMetaData
    {
        private readonly Dictionary<string, int> _indexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public DataObjectMetaData(string tableName, IList<string> columns)
        {
            TableName = tableName;
            Columns = new List<string>(columns).AsReadOnly();
            for (int i = 0; i < Columns.Count; i++)
            {
                if (!_indexes.ContainsKey(Columns[i]))
                    _indexes.Add(Columns[i], i);
            }
        }

        public string TableName { get; }

        public IList<string> Columns { get; }

        /// <summary>
        /// Position of the column (case-insensitive), or -1.
        /// </summary>
        public int IndexOf(string column)
        {
            int index;
            return column != null && _indexes.TryGetValue(column, out index) ? index : -1;
        }
    }
}
