using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>
    /// A table joined to the sorted table: JOIN TableName AS Alias ON Alias.JoinColumn = BaseTable.BaseColumn,
    /// contributing Columns.
    /// </summary>
    public class JoinedTableDescription
    {
        public JoinedTableDescription(string tableName, string alias, List<string> columns, string joinColumn, string baseTable, string baseColumn)
        {
            TableName = tableName;
            Alias = alias;
            Columns = columns ?? new List<string>();
            JoinColumn = joinColumn;
            BaseTable = baseTable;
            BaseColumn = baseColumn;
        }

        public string TableName { get; }

        public string Alias { get; }

        public List<string> Columns { get; }

        public string JoinColumn { get; }

        public string BaseTable { get; }

        public string BaseColumn { get; }
    }
}
