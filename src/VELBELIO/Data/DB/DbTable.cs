using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Table layout: name, XML group name and the ordered columns. A column's position is its index in every row array.
    /// </summary>
    public class DbTable
    {
        private readonly Dictionary<string, int> _columnIndexes;

        public DbTable(string tableName, string xmlGroup, DbColumn[] columns)
        {
            TableName = tableName;
            XmlGroup = xmlGroup;
            Columns = columns ?? new DbColumn[0];
            _columnIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < Columns.Length; i++)
            {
                if (!_columnIndexes.ContainsKey(Columns[i].Name))
                    _columnIndexes.Add(Columns[i].Name, i);
            }
        }

        public string TableName { get; }

        public string XmlGroup { get; }

        public DbColumn[] Columns { get; }

        /// <summary>
        /// Numeric table ID used in link columns; -1 when the table has none.
        /// </summary>
        public virtual int LinkTableID
        {
            get { return -1; }
        }

        public string ColumnName(int index)
        {
            return Columns[index].Name;
        }

        /// <summary>
        /// Position of the named column (case-insensitive), or -1 when the table has no such column.
        /// </summary>
        public int ColumnIndexFast(string columnName)
        {
            int index;
            if (columnName != null && _columnIndexes.TryGetValue(columnName, out index))
                return index;
            return -1;
        }

        public override string ToString()
        {
            return TableName;
        }
    }
}
