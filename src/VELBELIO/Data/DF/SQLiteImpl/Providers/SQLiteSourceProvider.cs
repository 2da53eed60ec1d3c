/*
 * Answers citation queries over the Source table and joins MasterSource, SourceLink, MediaLink and
 * WebLink when a question spans tables. Those link tables name their record by a table id plus a
 * record id, which is why the Source table id is passed so often. Most methods build a WHERE text
 * or a full query and hand it to the base class with positional parameters, whose order must match
 * the placeholders. FindCitation may register a formatter that the SQL function
 * FORMAT_SOURCE_TITLE reads, and it releases the key after the query. PreparedTextList is a sorted
 * list kept in memory over texts the caller supplies, searched with LIKE patterns turned into
 * regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Citations (the Source table).</summary>
    public class SQLiteSourceProvider : SQLiteDataObjectProvider, ISourceProvider
    {
        public SQLiteSourceProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Source).Table)
        {
        }

        /// <summary>
        /// The table id that the link tables use to point at citations.
        /// </summary>
        private static readonly int SourceTable = (int)NextDbUtil.TableID.Source;

        public long GetCount(bool useMainDb)
        {
            // The flag does not change the result; this returns the base class count for this
            // table.
            return GetCount();
        }

        public IEnumerable<IDataObject> GetAllSources()
        {
            return EnumerateAllObjects();
        }

        /// <summary>Citations of the master sources kept in the repository.</summary>
        public IEnumerable<IDataObject> GetAssociatedSourcesByRepositoryID(int repositoryId)
        {
            // A citation reaches a repository only through its master source, so citations with no
            // master source never match.
            return QueryObjects("MasterSourceID IN (SELECT ID FROM MasterSource WHERE RepositoryID = ?) ORDER BY ID", repositoryId);
        }

        public long GetAssociatedSourcesCountByRepositoryID(int repositoryId)
        {
            return GetNumberOfObjectsByFilter("MasterSourceID IN (SELECT ID FROM MasterSource WHERE RepositoryID = ?)", repositoryId);
        }

        /// <summary>Citations of the master sources that have the media file linked to them.</summary>
        public IList<int> GetSourceObjectIDsWhichContainsMedia(long[] masterSourceIds, int mediaFileId)
        {
            // Null or empty master source ids return an empty list early, so no query with an
            // empty IN list is built.
            if (masterSourceIds == null || masterSourceIds.Length == 0)
            {
                return new List<int>();
            }
            // The parameter order is the Source table id for the join, then the media file id,
            // then one value per master source id, matching the placeholders left to right.
            var parameters = new List<object> { SourceTable, mediaFileId };
            parameters.AddRange(masterSourceIds.Cast<object>());
            return QueryIds("SELECT DISTINCT Source.ID FROM Source JOIN MediaLink ON MediaLink.LinkID = Source.ID AND MediaLink.LinkTableID = ? " +
                "WHERE MediaLink.MediaFileID = ? AND Source.MasterSourceID IN (" + string.Join(", ", masterSourceIds.Select(m => "?")) + ") ORDER BY Source.ID",
                parameters.ToArray()).Select(id => (int)id).ToList();
        }

        /// <summary>Citations linked to no record and no media file (SourceListFilterType names no narrower kind).</summary>
        public IList<IDataObject> GetUnlinkedSources(SourceListFilterType filterType)
        {
            return QueryObjects("ID NOT IN (SELECT SourceID FROM SourceLink) AND ID NOT IN (SELECT LinkID FROM MediaLink WHERE LinkTableID = ?) ORDER BY ID", SourceTable);
        }

        public Task<ISortedDataProvider> CreatePreparedSourceTextList(IDictionary<int, string> preparedData)
        {
            // The list is sorted on a thread-pool task. A null dictionary gives an empty list
            // rather than an error.
            return Task.Run<ISortedDataProvider>(() => new PreparedTextList(preparedData ?? new Dictionary<int, string>()));
        }

        /// <summary>
        /// The oldest citation with the comment and page number (null as empty), the PID and a web
        /// link with the URL when they are given, of the master source given by id, else by PID,
        /// else by its formatted title; -1 when none.
        /// </summary>
        public long FindCitation(string pid, string comment, string pageNumber, string url, string masterSourceStrRepres, string masterSourcePID, int? masterSourceId, FormatInfo masterSourceFormatter)
        {
            // Both sides are compared as '' when empty, so a null or empty comment matches a
            // stored NULL or ''. The same holds for the page number.
            var filter = new StringBuilder("IFNULL(Comment, '') = ? AND IFNULL(PageNumber, '') = ?");
            var parameters = new List<object> { comment ?? string.Empty, pageNumber ?? string.Empty };
            // The PID and the URL narrow the search only when they are not empty.
            if (!string.IsNullOrEmpty(pid))
            {
                filter.Append(" AND PID = ?");
                parameters.Add(pid);
            }
            if (!string.IsNullOrEmpty(url))
            {
                // The citation must have a web link in the Source table with exactly this URL.
                filter.Append(" AND ID IN (SELECT LinkID FROM WebLink WHERE LinkTableID = ? AND Url = ?)");
                parameters.Add(SourceTable);
                parameters.Add(url);
            }
            string formatterKey = null;
            // Only one way of picking the master source is used, in this priority: id, then PID,
            // then formatted title. When none is given, the master source is not checked at all.
            if (masterSourceId.HasValue)
            {
                filter.Append(" AND MasterSourceID = ?");
                parameters.Add(masterSourceId.Value);
            }
            else if (!string.IsNullOrEmpty(masterSourcePID))
            {
                filter.Append(" AND MasterSourceID IN (SELECT ID FROM MasterSource WHERE PID = ?)");
                parameters.Add(masterSourcePID);
            }
            else if (masterSourceStrRepres != null)
            {
                // The formatter is registered under a key so that FORMAT_SOURCE_TITLE can find it
                // during the query. With no formatter the key is null. The title to match is
                // trimmed before it is compared.
                formatterKey = masterSourceFormatter == null ? null : SQLiteFunctions.RegisterArgument(masterSourceFormatter);
                filter.Append(" AND MasterSourceID IN (SELECT ID FROM MasterSource WHERE FORMAT_SOURCE_TITLE(Title, ?) = ?)");
                parameters.Add(formatterKey);
                parameters.Add(masterSourceStrRepres.Trim());
            }
            // The finally block releases the formatter key even when the query throws. On the id
            // and PID paths the key stays null.
            try
            {
                IList<long> ids = QueryIds("SELECT ID FROM Source WHERE " + filter + " ORDER BY ID LIMIT 1", parameters.ToArray());
                // Ordering by ID with LIMIT 1 picks the oldest matching citation, and -1 marks no
                // match.
                return ids.Count == 0 ? -1 : ids[0];
            }
            finally
            {
                SQLiteFunctions.ReleaseArgument(formatterKey);
            }
        }

        /// <summary>The citations that have the web link, or a web link with its (non-empty) URL.</summary>
        public IEnumerable<long> GetCitationIdByWebLinkId(int webLinkId)
        {
            // g is the given web link and w is any web link on the Source table. w matches when it
            // is g itself, or when it has the same URL as g and that URL is not empty, so a link
            // with an empty URL matches only itself. The final IN keeps only ids of citations that
            // exist.
            return QueryIds("SELECT DISTINCT w.LinkID FROM WebLink AS w JOIN WebLink AS g ON g.ID = ? " +
                "WHERE w.LinkTableID = ? AND (w.ID = g.ID OR (IFNULL(g.Url, '') <> '' AND w.Url = g.Url)) AND w.LinkID IN (SELECT ID FROM Source) ORDER BY w.LinkID",
                webLinkId, SourceTable);
        }

        /// <summary>(ID, Comment, Footnote, PageNumber, URL of its first web link) of every citation.</summary>
        public IEnumerable<Tuple<long, string, string, string, string>> GetCitationInfoForSpellCheck()
        {
            // The correlated subquery takes the URL of each citation's web link with the lowest
            // ID, or null when the citation has none. Any column value that is not a string
            // becomes null through "as string".
            return QueryRows("SELECT ID, Comment, Footnote, PageNumber, (SELECT Url FROM WebLink WHERE WebLink.LinkTableID = ? AND WebLink.LinkID = Source.ID ORDER BY WebLink.ID LIMIT 1) " +
                "FROM Source ORDER BY ID", SourceTable)
                .Select(row => Tuple.Create(SQLiteValues.ToInt64(row[0]), row[1] as string, row[2] as string, row[3] as string, row[4] as string)).ToList();
        }

        /// <summary>Citations on the person, its facts, its relationships and their facts.</summary>
        public IList<int> GetRelatedSourcesIds(int personId)
        {
            // Selects the relationships the person belongs to. It is inserted twice below, and
            // each copy needs its own two person id parameters.
            const string relationships = "SELECT ID FROM Relationship WHERE Person1ID = ? OR Person2ID = ?";
            int person = (int)NextDbUtil.TableID.Person, relationship = (int)NextDbUtil.TableID.Relationship, fact = (int)NextDbUtil.TableID.Fact;
            // The parameters follow the placeholders: Person table and person id; Relationship
            // table and person id twice; Fact table; Person table and person id; Relationship
            // table and person id twice. That makes eleven in all.
            return QueryIds("SELECT DISTINCT SourceID FROM SourceLink WHERE (LinkTableID = ? AND LinkID = ?) " +
                "OR (LinkTableID = ? AND LinkID IN (" + relationships + ")) " +
                "OR (LinkTableID = ? AND LinkID IN (SELECT ID FROM Fact WHERE (LinkTableID = ? AND LinkID = ?) OR (LinkTableID = ? AND LinkID IN (" + relationships + ")))) " +
                "ORDER BY SourceID",
                person, personId, relationship, personId, personId, fact, person, personId, relationship, personId, personId)
                .Select(id => (int)id).ToList();
        }

        /// <summary>(ID, formattedText) rows held in memory, ordered by the text (case-insensitive), then by ID.</summary>
        private sealed class PreparedTextList : ISortedDataProvider
        {
            /// <summary>
            /// Every row this list builds shares this two-field layout.
            /// </summary>
            private static readonly DataObjectMetaData Layout = new DataObjectMetaData("PreparedSourceText", new[] { "ID", "formattedText" });
            private readonly List<KeyValuePair<int, string>> _rows;
            /// <summary>
            /// The position of each id, built once in the constructor so that GetIndexByObjectId
            /// needs no scan.
            /// </summary>
            private readonly Dictionary<long, int> _indexes = new Dictionary<long, int>();

            public PreparedTextList(IDictionary<int, string> data)
            {
                // Null texts sort as empty. Texts are compared in the current culture ignoring
                // case, and ties are broken by id, so {3:"b", 1:"B", 2:"a"} become 2, 1, 3.
                _rows = data.OrderBy(p => p.Value ?? string.Empty, StringComparer.CurrentCultureIgnoreCase).ThenBy(p => p.Key).ToList();
                for (int i = 0; i < _rows.Count; i++)
                {
                    _indexes[_rows[i].Key] = i;
                }
            }

            public long Count => _rows.Count;

            public IDataObject GetObjectByIndex(int index)
            {
                // An index outside the list gives null instead of throwing.
                return index < 0 || index >= _rows.Count ? null : Row(_rows[index]);
            }

            public IList<IDataObject> FetchRange(int startIndex, int count)
            {
                return _rows.Skip(Math.Max(startIndex, 0)).Take(Math.Max(count, 0)).Select(Row).ToList();
            }

            public long GetIndexByObjectId(int objectId)
            {
                int index;
                // An unknown id gives -1.
                return _indexes.TryGetValue(objectId, out index) ? index : -1;
            }

            public long GetObjectIdByIndex(int index)
            {
                return index < 0 || index >= _rows.Count ? -1 : _rows[index].Key;
            }

            public IList<long> GetOrderedIDs()
            {
                return _rows.Select(p => (long)p.Key).ToList();
            }

            /// <summary>
            /// The field name is ignored because each row has only one text. Next and previous
            /// searches start one step past the given index.
            /// </summary>
            public long FindFirstIndex(string fieldName, string pattern) => Find(Like(pattern), 0, 1);
            public long FindNextIndex(string fieldName, string pattern, int index) => Find(Like(pattern), index + 1, 1);
            public long FindPrevIndex(string fieldName, string pattern, int index) => Find(Like(pattern), index - 1, -1);
            public long FindFirstIndexRegexp(string fieldName, string regexp) => Find(new Regex(regexp), 0, 1);
            public long FindNextIndexRegexp(string fieldName, string regexp, int index) => Find(new Regex(regexp), index + 1, 1);
            public long FindPrevIndexRegexp(string fieldName, string regexp, int index) => Find(new Regex(regexp), index - 1, -1);

            public Task<List<long>> FindAllIdx(string fieldName, string pattern)
            {
                return FindAllIdx(new[] { (fieldName, pattern) });
            }

            /// <summary>Ids, in list order, of the rows whose text matches every LIKE pattern.</summary>
            public Task<List<long>> FindAllIdx((string, string)[] fieldPatterns)
            {
                // A null pattern array counts as empty, and no patterns give an empty result
                // rather than every row.
                List<Regex> patterns = (fieldPatterns ?? new (string, string)[0]).Select(f => Like(f.Item2)).ToList();
                return Task.FromResult(patterns.Count == 0 ? new List<long>()
                    : _rows.Where(p => patterns.All(r => r.IsMatch(p.Value ?? string.Empty))).Select(p => (long)p.Key).ToList());
            }

            public void Dispose()
            {
            }

            /// <summary>A SQL LIKE pattern (% and _, case-insensitive) as a regular expression.</summary>
            private static Regex Like(string pattern)
            {
                return SQLiteFunctions.LikeRegex(pattern ?? string.Empty, null);
            }

            /// <summary>
            /// Walks from start by step until a text matches or an end of the list is reached. A
            /// start outside the list, such as -1 from FindPrevIndex at index 0, returns -1 at
            /// once.
            /// </summary>
            private long Find(Regex regex, int start, int step)
            {
                for (int i = start; i >= 0 && i < _rows.Count; i += step)
                {
                    if (regex.IsMatch(_rows[i].Value ?? string.Empty))
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>One prepared text; it exists only in the list, so it cannot be written.</summary>
            private static IDataObject Row(KeyValuePair<int, string> pair)
            {
                // The key is widened to long for the ID field. The row is a read-only
                // SQLiteRowsSortedProvider.Row.
                return new SQLiteRowsSortedProvider.Row(Layout, (long)pair.Key, pair.Value);
            }
        }
    }
}
