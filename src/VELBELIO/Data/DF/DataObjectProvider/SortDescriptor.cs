using System;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>One sort key for a sorted provider: a column, an SQL expression or an SQL function.</summary>
    public class SortDescriptor
    {
        /// <summary>A sub-select whose value is passed to the sort function, and the providers it reads.</summary>
        public class ExtraQueryInfo
        {
            public ExtraQueryInfo(string query, params IDataObjectProvider[] providers)
            {
                Query = query;
                Providers = providers ?? new IDataObjectProvider[0];
            }

            public string Query { get; }

            public IDataObjectProvider[] Providers { get; }
        }

        public SortDescriptor(string propertyName, bool isAscending)
            : this(propertyName, isAscending, SortDescriptorSortOrder.Default)
        {
        }

        public SortDescriptor(string propertyName, bool isAscending, SortDescriptorSortOrder sortOrder, string collation = null)
        {
            PropertyName = propertyName;
            IsAscending = isAscending;
            SortOrder = sortOrder;
            Collation = collation;
        }

        /// <summary>Sorts by the SQL function <paramref name="functionName"/> applied to the column.</summary>
        public SortDescriptor(string propertyName, bool isAscending, string functionName)
            : this(propertyName, isAscending)
        {
            FunctionName = functionName;
        }

        /// <summary>Sorts by an SQL expression.</summary>
        public SortDescriptor(bool isAscending, string sqlExpression, SortDescriptorSortOrder sortOrder)
        {
            IsAscending = isAscending;
            SqlExpression = sqlExpression;
            SortOrder = sortOrder;
        }

        /// <summary>Sorts by the SQL function <paramref name="functionName"/> that wraps a predicate on the row id.</summary>
        public SortDescriptor(bool isAscending, string functionName, Predicate<int> predicate)
        {
            IsAscending = isAscending;
            FunctionName = functionName;
            Predicate = predicate;
        }

        /// <summary>
        /// Sorts by the SQL function <paramref name="firstTitle"/> applied to the column, the formatter
        /// and the values of the extra queries.
        /// </summary>
        public SortDescriptor(string propertyName, bool isAscending, string firstTitle, object formatter, ExtraQueryInfo[] extras,
            SortDescriptorSortOrder sortOrder = SortDescriptorSortOrder.Default, string collation = null)
            : this(propertyName, isAscending, sortOrder, collation)
        {
            FunctionName = firstTitle;
            Formatter = formatter;
            Extras = extras;
        }

        public string PropertyName { get; }

        public bool IsAscending { get; }

        public SortDescriptorSortOrder SortOrder { get; }

        public string Collation { get; }

        public string FunctionName { get; }

        public string SqlExpression { get; }

        public object Formatter { get; }

        public ExtraQueryInfo[] Extras { get; }

        public Predicate<int> Predicate { get; }
    }
}
