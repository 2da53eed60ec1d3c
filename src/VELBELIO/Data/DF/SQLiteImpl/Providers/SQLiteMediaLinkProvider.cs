/*
 * Builds SQL over the MediaLink table for counts, sorted link lists and a per-file list of link
 * owners. ReachableLinks is the core: it returns one parenthesized OR of positional-parameter
 * alternatives and appends the matching values to a caller's list. CountReachable, ReachableFilter
 * and SQLiteMediaFileProvider's reachable queries all build on it. Sorted lists run over MediaLink
 * joined with MediaFile, built on a worker thread. OwnerRows caches the rows of one query in
 * memory and re-runs the query to search them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Links of media files to records (the MediaLink table). A link's owner is LinkID in the table
    /// LinkTableID. "All links of an object" reach further than its own links: a person's take in
    /// its facts, its relationships and their facts and the citations of all of these; a
    /// relationship's its facts and citations; a fact's its citations; a master source's its
    /// citations. MediaFileFilter.None and All both keep every link.
    /// </summary>
    public class SQLiteMediaLinkProvider : SQLiteDataObjectProvider, IMediaLinkProvider
    {
        /// <summary>
        /// Table ids used both as switch labels and as SQL parameter values; CitationTable is the
        /// Source table's id, so citations are Source rows.
        /// </summary>
        private const int FactTable = (int)NextDbUtil.TableID.Fact;
        private const int PersonTable = (int)NextDbUtil.TableID.Person;
        private const int PlaceTable = (int)NextDbUtil.TableID.Place;
        private const int RelationshipTable = (int)NextDbUtil.TableID.Relationship;
        private const int MasterSourceTable = (int)NextDbUtil.TableID.MasterSource;
        private const int CitationTable = (int)NextDbUtil.TableID.Source;

        /// <summary>MediaLink joined with the media file of each link, so lists sort and search by FileCaption and FileName.</summary>
        private const string LinksWithFiles = "\"MediaLink\" JOIN \"MediaFile\" ON \"MediaFile\".\"ID\" = \"MediaLink\".\"MediaFileID\"";

        public SQLiteMediaLinkProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.MediaLink).Table)
        {
        }

        /// <summary>
        /// A condition on MediaLink columns (LinkID, LinkTableID) that holds for every link reachable
        /// from the object, as described on the class; its values are added to parameters.
        /// </summary>
        internal static string ReachableLinks(int objectId, int linkTableId, List<object> parameters)
        {
            // owners holds the OR-ed alternatives. add appends the text and its values together,
            // because the placeholders are positional and each '?' must meet its value in the same
            // order.
            var owners = new List<string>();
            Action<string, object[]> add = (text, values) =>
            {
                owners.Add(text);
                parameters.AddRange(values);
            };
            // The object's own links come first for every table; for a table with no case below,
            // such as Place, this is the whole condition.
            add("(LinkTableID = ? AND LinkID = ?)", new object[] { linkTableId, objectId });
            object[] one = { objectId };
            // with puts the table id in front of a subquery's values, because each alternative
            // starts with "LinkTableID = ?"; for example, with(FactTable, {5}) gives {FactTable,
            // 5}.
            Func<int, object[], object[]> with = (table, values) => new object[] { table }.Concat(values).ToArray();
            // Subqueries yielding relationship and fact ids, kept so the citation step below can
            // reuse them; null means the object has none of that kind.
            string relationships = null;
            object[] relationshipValues = null;
            string facts = null;
            object[] factValues = null;
            switch (linkTableId)
            {
                // For person 7, the relationships are those with 7 as either partner, and the
                // facts are the person's own plus those of these relationships, so factValues is
                // {PersonTable, 7, RelationshipTable, 7, 7}.
                case PersonTable:
                    relationships = "SELECT ID FROM Relationship WHERE Person1ID = ? OR Person2ID = ?";
                    relationshipValues = new object[] { objectId, objectId };
                    facts = "SELECT ID FROM Fact WHERE (LinkTableID = ? AND LinkID = ?) OR (LinkTableID = ? AND LinkID IN (" + relationships + "))";
                    factValues = new object[] { PersonTable, objectId, RelationshipTable }.Concat(relationshipValues).ToArray();
                    add("(LinkTableID = ? AND LinkID IN (" + relationships + "))", with(RelationshipTable, relationshipValues));
                    add("(LinkTableID = ? AND LinkID IN (" + facts + "))", with(FactTable, factValues));
                    break;
                case RelationshipTable:
                    // "SELECT ?" is a one-row subquery of the relationship's own id, so the
                    // citation step can treat it like a person's relationship list. Its own links
                    // are already covered, so only its facts are added here.
                    relationships = "SELECT ?";
                    relationshipValues = one;
                    facts = "SELECT ID FROM Fact WHERE LinkTableID = ? AND LinkID = ?";
                    factValues = new object[] { RelationshipTable, objectId };
                    add("(LinkTableID = ? AND LinkID IN (" + facts + "))", with(FactTable, factValues));
                    break;
                case FactTable:
                    // For a fact, only citations are added; "SELECT ?" stands for the fact itself.
                    facts = "SELECT ?";
                    factValues = one;
                    break;
                case MasterSourceTable:
                    // A master source reaches the links of its citations (Source rows with this
                    // MasterSourceID); facts stays null, so no citation step follows.
                    add("(LinkTableID = ? AND LinkID IN (SELECT ID FROM Source WHERE MasterSourceID = ?))", with(CitationTable, one));
                    break;
            }
            // facts is set only for a person, a relationship or a fact.
            if (facts != null)
            {
                // The citations of the object, of its facts and of its relationships.
                var cited = new List<string> { "(LinkTableID = ? AND LinkID IN (" + facts + "))" };
                var citedValues = new List<object>(with(FactTable, factValues));
                // Only a person can have citations attached to it directly; a relationship's own
                // citations come through the relationships branch below.
                if (linkTableId == PersonTable)
                {
                    cited.Add("(LinkTableID = ? AND LinkID = ?)");
                    citedValues.AddRange(new object[] { PersonTable, objectId });
                }
                if (relationships != null)
                {
                    cited.Add("(LinkTableID = ? AND LinkID IN (" + relationships + "))");
                    citedValues.AddRange(with(RelationshipTable, relationshipValues));
                }
                // SourceLink rows say which owners a citation cites; their SourceIDs pick the
                // citations whose MediaLink rows are added. CitationTable goes first because the
                // outer text starts with "LinkTableID = ?".
                add("(LinkTableID = ? AND LinkID IN (SELECT SourceID FROM SourceLink WHERE " + string.Join(" OR ", cited) + "))", with(CitationTable, citedValues.ToArray()));
            }
            // The parentheses let callers put the condition after WHERE or inside another filter
            // without OR leaking out. owners always holds at least the first alternative.
            return "(" + string.Join(" OR ", owners) + ")";
        }

        /// <summary>
        /// useMainDb is not used; the count comes from the base GetCount.
        /// </summary>
        public long GetCount(bool useMainDb)
        {
            return GetCount();
        }

        /// <summary>
        /// Counts only the object's direct links; the filter argument is not used, as None and All
        /// both keep every link.
        /// </summary>
        public Task<long> GetCount(int objectId, int linkTableId, MediaFileFilter filter, CancellationToken ct)
        {
            return Task.Run(() => GetNumberOfObjectsByFilter("LinkID = ? AND LinkTableID = ?", objectId, linkTableId), ct);
        }

        /// <summary>Links reachable from the object; with distinct, media files reached through them.</summary>
        public Task<long> GetCountOfAllMediaLinksLinkedToObject(int objectId, int linkTableId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            // Task.Run looks at the token only before the work starts; a started count runs to the
            // end.
            return Task.Run(() => CountReachable(Storage, objectId, linkTableId, distinct), ct);
        }

        public Task<long> GetCountOfMediaLinksLinkedToMasterSource(int masterSourceId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            return Task.Run(() => CountReachable(Storage, masterSourceId, MasterSourceTable, distinct), ct);
        }

        /// <summary>
        /// The table is given by the caller. This counts links in that table whose LinkID is a
        /// Source row of the master source, so one file linked twice counts twice.
        /// </summary>
        public long GetNumberOfMediaIndirectlyLinkedToMasterSource(int masterSourceId, int sourceLinkTableId)
        {
            return SQLiteValues.ToInt64(QueryScalar("SELECT COUNT(*) FROM MediaLink WHERE LinkTableID = ? AND LinkID IN (SELECT ID FROM Source WHERE MasterSourceID = ?)",
                sourceLinkTableId, masterSourceId));
        }

        /// <summary>
        /// LIMIT 1 stops at the first matching link; a non-null result means at least one exists.
        /// </summary>
        public bool HasMediaIndirectlyLinkedToMasterSource(int masterSourceId, int sourceLinkTableId)
        {
            return QueryScalar("SELECT 1 FROM MediaLink WHERE LinkTableID = ? AND LinkID IN (SELECT ID FROM Source WHERE MasterSourceID = ?) LIMIT 1",
                sourceLinkTableId, masterSourceId) != null;
        }

        /// <summary>
        /// filter is SQL over MediaLink columns, and parameters fill its placeholders; action gets
        /// MediaFileID, LinkID and LinkTableID in that order.
        /// </summary>
        public void ProcessMediaLinks(Action<long, long, long> action, string filter, params object[] parameters)
        {
            foreach (object[] row in QueryRows("SELECT MediaFileID, LinkID, LinkTableID FROM MediaLink" + Where(filter), parameters))
            {
                action(SQLiteValues.ToInt64(row[0]), SQLiteValues.ToInt64(row[1]), SQLiteValues.ToInt64(row[2]));
            }
        }

        /// <summary>
        /// DISTINCT hands each media file to action once, however many matching links it has.
        /// </summary>
        public void ProcessUniqueMediaFileIDs(Action<long> action, string filter, params object[] parameters)
        {
            foreach (long id in QueryIds("SELECT DISTINCT MediaFileID FROM MediaLink" + Where(filter), parameters))
            {
                action(id);
            }
        }

        /// <summary>Every link, sorted also by the columns of its media file.</summary>
        public new Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors)
        {
            // new hides the base GetSorted so the list also carries the joined MediaFile columns;
            // a null filter keeps every link.
            return Sorted(sortDescriptors, null, new object[0], CancellationToken.None);
        }

        /// <summary>The object's own links.</summary>
        public Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, CancellationToken ct)
        {
            // The columns are qualified because the FROM joins MediaFile, which also has an ID.
            return Sorted(sortDescriptors, "\"MediaLink\".LinkID = ? AND \"MediaLink\".LinkTableID = ?", new object[] { objectId, linkTableId }, ct);
        }

        public Task<IUpdatableSortedDataProvider> GetSortedAllMediaLinksLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            // C# evaluates arguments left to right, so ReachableFilter fills parameters before
            // parameters.ToArray() copies them.
            var parameters = new List<object>();
            return Sorted(sortDescriptors, ReachableFilter(objectId, linkTableId, distinct, parameters), parameters.ToArray(), ct);
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaLinksLinkedToMasterSource(IEnumerable<SortDescriptor> sortDescriptors, int masterSourceId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            var parameters = new List<object>();
            return Sorted(sortDescriptors, ReachableFilter(masterSourceId, MasterSourceTable, distinct, parameters), parameters.ToArray(), ct);
        }

        /// <summary>
        /// The links of one media file as rows of ID, LinkID, LinkTableID, FactID, TextRepres and
        /// PersonSex, sorted by TextRepres: a fact's link names the person or relationship the fact
        /// belongs to (LinkID, LinkTableID) and the fact (FactID); the text is the person's name
        /// ("R" format: reversed), both partners' names, the citation's or master source's title or
        /// the place name.
        /// </summary>
        public Task<IIndexCustomDataProvider> GetSortedByOwnerStringRepresentation(int mediaFileId, PersonFormatInfo personFormatInfo, string personNameFormat, TemplatizedSourceFormatInfo sourceFormatInfo, RelationshipFormatInfo relationshipFormatInfo, TemplatizedCitationFormatInfo citationFormatInfo, bool useMainDb, CancellationToken ct)
        {
            // "R" selects the reversed-name column; any other format uses FullName.
            string name = personNameFormat == "R" ? "FullNameReversed" : "FullName";
            // A link to a fact is reported under the fact's own owner (its LinkID and LinkTableID)
            // with the fact in FactID. Other links keep their owner and get a NULL FactID. The
            // LEFT JOIN keeps the non-fact links.
            string owners =
                "SELECT l.ID AS ID, CASE WHEN l.LinkTableID = ? THEN f.LinkID ELSE l.LinkID END AS LinkID, " +
                "CASE WHEN l.LinkTableID = ? THEN f.LinkTableID ELSE l.LinkTableID END AS LinkTableID, " +
                "CASE WHEN l.LinkTableID = ? THEN f.ID END AS FactID " +
                "FROM MediaLink AS l LEFT JOIN Fact AS f ON l.LinkTableID = ? AND f.ID = l.LinkID WHERE l.MediaFileID = ?";
            // TextRepres depends on the owner's table: a citation shows its master source's title.
            // Any other table gives NULL, which SQLite sorts before text.
            string sql =
                "SELECT o.ID, o.LinkID, o.LinkTableID, o.FactID, CASE o.LinkTableID " +
                "WHEN ? THEN (SELECT " + name + " FROM Person WHERE ID = o.LinkID) " +
                "WHEN ? THEN (SELECT IFNULL(p1." + name + ", '') || ' & ' || IFNULL(p2." + name + ", '') FROM Relationship AS r " +
                    "LEFT JOIN Person AS p1 ON p1.ID = r.Person1ID LEFT JOIN Person AS p2 ON p2.ID = r.Person2ID WHERE r.ID = o.LinkID) " +
                "WHEN ? THEN (SELECT m.Title FROM Source AS s JOIN MasterSource AS m ON m.ID = s.MasterSourceID WHERE s.ID = o.LinkID) " +
                "WHEN ? THEN (SELECT Title FROM MasterSource WHERE ID = o.LinkID) " +
                "WHEN ? THEN (SELECT FORMAT_PLACE_NAME_SIMPLE(Name) FROM Place WHERE ID = o.LinkID) END AS TextRepres, " +
                "CASE WHEN o.LinkTableID = ? THEN (SELECT Sex FROM Person WHERE ID = o.LinkID) END AS PersonSex " +
                "FROM (" + owners + ") AS o";
            // Values follow the '?' in the SQL text: the five CASE tables and PersonSex's
            // PersonTable of the outer query, then the owners subquery's three CASE fact tables,
            // its join's fact table and the media file id, eleven in all.
            object[] parameters = { PersonTable, RelationshipTable, CitationTable, MasterSourceTable, PlaceTable, PersonTable, FactTable, FactTable, FactTable, FactTable, mediaFileId };
            // OwnerRows runs its query in the constructor, so the loading happens inside Task.Run.
            return Task.Run<IIndexCustomDataProvider>(() => new OwnerRows(this, sql, parameters), ct);
        }

        /// <summary>The links reachable from the object; with distinct, the media files reached through them.</summary>
        internal static long CountReachable(SQLiteStorage storage, int objectId, int linkTableId, bool distinct)
        {
            // A file linked both to a person and to one of the person's facts counts 2 without
            // distinct and 1 with it.
            var parameters = new List<object>();
            string condition = ReachableLinks(objectId, linkTableId, parameters);
            return SQLiteValues.ToInt64(storage.ExecuteScalar("SELECT COUNT(" + (distinct ? "DISTINCT MediaFileID" : "*") + ") FROM MediaLink WHERE " + condition, parameters.ToArray()));
        }

        /// <summary>Links reachable from the object; with distinct, the first link of each media file among them.</summary>
        private static string ReachableFilter(int objectId, int linkTableId, bool distinct, List<object> parameters)
        {
            string condition = ReachableLinks(objectId, linkTableId, parameters);
            // With distinct, each media file keeps only its lowest-ID reachable link; for links 4
            // and 9 to the same file, only 4 stays.
            return "\"MediaLink\".ID IN (SELECT " + (distinct ? "MIN(ID)" : "ID") + " FROM MediaLink WHERE " + condition + (distinct ? " GROUP BY MediaFileID" : string.Empty) + ")";
        }

        /// <summary>
        /// A null sortDescriptors becomes an empty list.
        /// </summary>
        private Task<IUpdatableSortedDataProvider> Sorted(IEnumerable<SortDescriptor> sortDescriptors, string filter, object[] parameters, CancellationToken ct)
        {
            return Task.Run<IUpdatableSortedDataProvider>(() => new SQLiteSortedDataProvider(this, "\"MediaLink\".rowid", LinksWithFiles, filter, parameters,
                (sortDescriptors ?? new SortDescriptor[0]).ToList()), ct);
        }

        /// <summary>Rows of a query in its order, read again on Update; conditions are SQL over the row's columns.</summary>
        private sealed class OwnerRows : IIndexCustomDataProvider
        {
            private readonly SQLiteMediaLinkProvider _provider;
            private readonly string _sql;
            private readonly object[] _parameters;
            /// <summary>
            /// Load and Dispose replace the whole list instead of changing it.
            /// </summary>
            private List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();

            public OwnerRows(SQLiteMediaLinkProvider provider, string sql, object[] parameters)
            {
                _provider = provider;
                _sql = sql;
                _parameters = parameters;
                // Loading here makes Count and GetDataByIndex usable at once.
                Load();
            }

            public long Count => _rows.Count;

            public Dictionary<string, object> GetDataByIndex(int index)
            {
                return _rows[index];
            }

            public long FindFirstIndexByCondition(string condition)
            {
                // The condition uses the wrapped query's column names and is checked by running
                // the query again. The first cached row whose ID matches wins, and if the data
                // changed since Load and no cached row matches, FindIndex gives -1.
                IList<long> ids = _provider.QueryIds("SELECT ID FROM (" + _sql + ") WHERE " + condition, _parameters);
                return ids.Count == 0 ? -1 : _rows.FindIndex(row => ids.Contains(SQLiteValues.ToInt64(row["ID"])));
            }

            public Task Update()
            {
                // The query runs on a worker thread, and the new rows replace the cached list when
                // it finishes.
                return Task.Run(() => Load());
            }

            public void Dispose()
            {
                // After Dispose, Count is 0 and no index is valid.
                _rows = new List<Dictionary<string, object>>();
            }

            private void Load()
            {
                // The names are in the order of the query's SELECT columns, so column i is stored
                // under names[i]. Rows with equal TextRepres, compared ignoring case, are ordered
                // by link ID.
                string[] names = { "ID", "LinkID", "LinkTableID", "FactID", "TextRepres", "PersonSex" };
                _rows = _provider.QueryRows("SELECT * FROM (" + _sql + ") ORDER BY TextRepres COLLATE NOCASE, ID", _parameters)
                    .Select(row => Enumerable.Range(0, names.Length).ToDictionary(i => names[i], i => row[i]))
                    .ToList();
            }
        }
    }
}
