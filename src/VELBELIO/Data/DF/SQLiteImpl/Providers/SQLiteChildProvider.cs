/*
 * Serves the ChildRelationship table through the generic SQLite row provider and adds bulk and
 * per-person updates. The sorted view of links by parent nature takes its ordered ids from a
 * SQLiteSortedDataProvider over a join of link, relationship, child and parent. Rows then fetches
 * display rows for a page of those ids with the same join. Both queries bind the nature for the
 * join's CASE, so parameter order must match the placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Links of children to the relationship of their parents (the ChildRelationship table).</summary>
    public class SQLiteChildProvider : SQLiteDataObjectProvider, IChildProvider
    {
        public SQLiteChildProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.ChildRelationship).Table)
        {
        }

        /// <summary>Puts every child back in creation order: ChildOrder 0 everywhere.</summary>
        public void ClearChildSortOrder()
        {
            // Only rows with a nonzero ChildOrder are written; rows whose ChildOrder is 0 or null
            // are left untouched.
            Execute("UPDATE ChildRelationship SET ChildOrder = ? WHERE IFNULL(ChildOrder, 0) <> 0", 0);
        }

        public void IterateChildRelationship(Action<long, long> callback, bool syncInProcess)
        {
            foreach (object[] row in QueryRows("SELECT PersonID, RelationshipID FROM ChildRelationship ORDER BY ID"))
            {
                // A null PersonID or RelationshipID reaches the callback as 0.
                callback(row[0] == null ? 0 : SQLiteValues.ToInt64(row[0]), row[1] == null ? 0 : SQLiteValues.ToInt64(row[1]));
            }
        }

        /// <summary>
        /// Sets the link as preferred only when the person has no preferred link yet. Returns the
        /// link id, or an empty list when nothing was eligible.
        /// </summary>
        public IEnumerable<long> SetPreferredChildRelationshipIfAbsent(int personId, int childRelationshipId, DateTime updateDate)
        {
            if (QueryScalar("SELECT 1 FROM ChildRelationship WHERE PersonID = ? AND Preferred <> 0 LIMIT 1", personId) != null)
            {
                return new List<long>();
            }
            // The id is read before the update so the result names the row the update touches. If
            // the link does not belong to the person, the list is empty and the update matches
            // nothing.
            IList<long> changed = QueryIds("SELECT ID FROM ChildRelationship WHERE PersonID = ? AND ID = ?", personId, childRelationshipId);
            Execute("UPDATE ChildRelationship SET Preferred = ?, UpdateDate = ? WHERE PersonID = ? AND ID = ?",
                true, SQLiteValues.ToDb(updateDate, ColumnType.DateTime), personId, childRelationshipId);
            return changed;
        }

        /// <summary>
        /// Child links in which a parent has the nature (Nature1 for Person1, else Nature2 for
        /// Person2), one row per link: (link id, that parent, child name, parent name, nature),
        /// sorted by the child's or the parent's full name.
        /// </summary>
        public Task<ISortedDataProvider> GetRelationshipsWithParentByNature(int nature, bool sortByChildName, bool isAscending)
        {
            // The sorted view is built on a thread-pool thread, so the caller awaits it.
            return Task.Run<ISortedDataProvider>(() => new ChildrenByNature(this, nature, sortByChildName, isAscending));
        }

        private sealed class ChildrenByNature : SQLiteRowsSortedProvider
        {
            /// <summary>
            /// The ? is the nature: pp joins Person1 when the link's Nature1 matches and Person2
            /// otherwise, and c is the child. The LEFT JOINs keep links whose person rows are
            /// missing.
            /// </summary>
            private const string From =
                "\"ChildRelationship\" JOIN Relationship r ON r.ID = \"ChildRelationship\".RelationshipID LEFT JOIN Person c ON c.ID = \"ChildRelationship\".PersonID " +
                "LEFT JOIN Person pp ON pp.ID = CASE WHEN \"ChildRelationship\".Nature1 = ? THEN r.Person1ID ELSE r.Person2ID END";

            /// <summary>
            /// Column names follow the ParentChildNameQueryColumn enum in declaration order and
            /// must line up with the five columns that Rows selects.
            /// </summary>
            private static readonly DataObjectMetaData Layout = new DataObjectMetaData("ChildWithParent",
                Enum.GetNames(typeof(ParentChildNameQueryColumn)).ToList());

            private readonly SQLiteChildProvider _children;
            private readonly int _nature;

            public ChildrenByNature(SQLiteChildProvider children, int nature, bool sortByChildName, bool isAscending)
            {
                _children = children;
                _nature = nature;
                var sort = new List<SortDescriptor> { new SortDescriptor(isAscending, sortByChildName ? "c.FullName" : "pp.FullName", SortDescriptorSortOrder.NullsLast) };
                // The three parameters fill the CASE in From and then the two filter placeholders.
                // For example, nature 2 binds (2, 2, 2). Null names sort last.
                Replace(new SQLiteSortedDataProvider(children, "\"ChildRelationship\".rowid", From, "(\"ChildRelationship\".Nature1 = ? OR \"ChildRelationship\".Nature2 = ?)",
                    new object[] { nature, nature, nature }, sort));
            }

            protected override IList<IDataObject> Rows(IList<long> ids)
            {
                // Parameters bind in SQL order: the nature for the fifth selected column, the
                // nature for the CASE, then the ids as a JSON array read by json_each.
                Dictionary<long, object[]> rows = _children.QueryRows(
                    "SELECT \"ChildRelationship\".ID, pp.ID, c.FullName, pp.FullName, ? FROM " + From + " WHERE \"ChildRelationship\".ID IN (SELECT value FROM json_each(?))",
                    _nature, _nature, IdList(ids)).ToDictionary(r => SQLiteValues.ToInt64(r[0]));
                // Rows are re-emitted in the order of ids, which carries the sort, and ids no
                // longer found are dropped. For example, ids [7, 3, 9] with 3 deleted yield rows
                // for 7 then 9.
                return ids.Where(rows.ContainsKey).Select(id => (IDataObject)new Row(Layout, rows[id])).ToList();
            }
        }
    }
}
