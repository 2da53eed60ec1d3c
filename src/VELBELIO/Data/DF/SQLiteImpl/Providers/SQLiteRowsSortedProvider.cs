/*
 * The wrapped SQLiteSortedDataProvider keeps the order, the id filter and the search state, and a
 * subclass turns ids into rows. Count, index and search calls are forwarded to it, with field
 * names first passed through Column, and the ids it returns become rows through Rows. A subclass
 * must call Replace before any other member is used, because every forwarding member reads
 * _sorted, which starts out null. The filter last given to SetFilteredIds is copied into three
 * fields so Replace can apply it again to a new provider. This class disposes each provider it
 * drops and the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// A sorted provider whose rows are query results of their own layout: the order, the id
    /// filter and the searches come from a SQLiteSortedDataProvider (replaceable, keeping the id
    /// filter), the rows from <see cref="Rows"/>, and field names are mapped by <see cref="Column"/>.
    /// </summary>
    internal abstract class SQLiteRowsSortedProvider : IUpdatableSortedDataProvider, ICustomSelectedSortedDataExtension
    {
        /// <summary>
        /// The provider that holds the order. It stays null until the first Replace and is owned by
        /// this class: it is disposed when replaced or on Dispose.
        /// </summary>
        private SQLiteSortedDataProvider _sorted;
        /// <summary>
        /// The arguments of the last SetFilteredIds call. Null here means no filter was ever set,
        /// and then a new provider keeps its own filter state.
        /// </summary>
        private List<long> _filteredIds;
        private FilterMode _filterMode;
        private bool _emptyResets;

        /// <summary>The rows with the ids, in that order.</summary>
        protected abstract IList<IDataObject> Rows(IList<long> ids);

        /// <summary>The column or SQL expression a field name of the rows stands for.</summary>
        protected virtual string Column(string field)
        {
            return field;
        }

        /// <summary>Puts a new order in place, with the id filter set so far.</summary>
        protected void Replace(SQLiteSortedDataProvider sorted)
        {
            if (_filteredIds != null)
            {
                sorted.SetFilteredIds(_filteredIds, _filterMode, _emptyResets);
            }
            // The old provider is disposed only after the field points to the new one, so the
            // field never holds a disposed provider.
            SQLiteSortedDataProvider old = _sorted;
            _sorted = sorted;
            old?.Dispose();
        }

        public long Count => _sorted.Count;

        public IList<long> FilteredIds => _sorted.FilteredIds;

        public FilterMode FilterMode => _sorted.FilterMode;

        public IDataObject GetObjectByIndex(int index)
        {
            // The index is turned into an id through the wrapped order, and only that one row is
            // fetched. FirstOrDefault gives null when Rows returns nothing for the id.
            return Rows(new[] { _sorted.GetObjectIdByIndex(index) }).FirstOrDefault();
        }

        public IDataObject GetCustomObjectByIndex(int index)
        {
            return GetObjectByIndex(index);
        }

        public IList<IDataObject> FetchRange(int startIndex, int count)
        {
            // Negative arguments are clamped to 0, so FetchRange(-3, 5) returns the first five
            // rows and a negative count returns none. The full ordered id list is read on each
            // call before skipping.
            return Rows(_sorted.GetOrderedIDs().Skip(Math.Max(0, startIndex)).Take(Math.Max(0, count)).ToList());
        }

        public long GetIndexByObjectId(int objectId) => _sorted.GetIndexByObjectId(objectId);

        public long GetObjectIdByIndex(int index) => _sorted.GetObjectIdByIndex(index);

        public IList<long> GetOrderedIDs() => _sorted.GetOrderedIDs();

        /// <summary>
        /// Searches run on the wrapped provider against whatever Column returns for the field, so a
        /// subclass can map a row field to a SQL column or expression.
        /// </summary>
        public long FindFirstIndex(string fieldName, string pattern) => _sorted.FindFirstIndex(Column(fieldName), pattern);

        public long FindNextIndex(string fieldName, string pattern, int index) => _sorted.FindNextIndex(Column(fieldName), pattern, index);

        public long FindPrevIndex(string fieldName, string pattern, int index) => _sorted.FindPrevIndex(Column(fieldName), pattern, index);

        public long FindFirstIndexRegexp(string fieldName, string regexp) => _sorted.FindFirstIndexRegexp(Column(fieldName), regexp);

        public long FindNextIndexRegexp(string fieldName, string regexp, int index) => _sorted.FindNextIndexRegexp(Column(fieldName), regexp, index);

        public long FindPrevIndexRegexp(string fieldName, string regexp, int index) => _sorted.FindPrevIndexRegexp(Column(fieldName), regexp, index);

        public Task<List<long>> FindAllIdx(string fieldName, string pattern) => _sorted.FindAllIdx(Column(fieldName), pattern);

        public Task<List<long>> FindAllIdx((string, string)[] fieldPatterns)
        {
            // Only the field name of each pair is mapped; the patterns are passed on unchanged and
            // in the same order.
            return _sorted.FindAllIdx(fieldPatterns.Select(p => (Column(p.Item1), p.Item2)).ToArray());
        }

        public Task SetFilteredIds(List<long> filteredIds, FilterMode filterMode, bool emptyIdsListResetsFilter)
        {
            // The filter is recorded before forwarding so that a later Replace reapplies exactly
            // this filter, mode and empty-list rule.
            _filteredIds = filteredIds;
            _filterMode = filterMode;
            _emptyResets = emptyIdsListResetsFilter;
            return _sorted.SetFilteredIds(filteredIds, filterMode, emptyIdsListResetsFilter);
        }

        public Task Update(CancellationToken cancellationToken) => _sorted.Update(cancellationToken);

        public void UpdateRecord(long recordID) => _sorted.UpdateRecord(recordID);

        public bool? HasRowsByRegExp(string fieldName, string regexp) => _sorted.HasRowsByRegExp(Column(fieldName), regexp);

        /// <summary>
        /// Disposes only the current provider; earlier ones were already disposed by Replace.
        /// </summary>
        public void Dispose()
        {
            _sorted?.Dispose();
        }

        /// <summary>A read-only row of query results or of a list held in memory.</summary>
        internal sealed class Row : DataObject
        {
            /// <summary>
            /// A Row is created in the Added state. Any attempt to save changes to it or delete it
            /// ends in one of the two overrides below, which throw NotSupportedException.
            /// </summary>
            public Row(DataObjectMetaData layout, params object[] values)
                : base(layout, values, DataObjectState.Added)
            {
            }

            protected override void WriteChanges(IDictionary<string, object> changes)
            {
                throw new NotSupportedException("These rows are read-only.");
            }

            protected override void DeleteRow()
            {
                throw new NotSupportedException("These rows are read-only.");
            }
        }
    }
}
