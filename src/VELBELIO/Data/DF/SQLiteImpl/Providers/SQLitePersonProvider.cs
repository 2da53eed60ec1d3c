/*
 * Answers queries about people straight from the SQLite tree file by building SQL over Person,
 * Fact, Relationship, ChildRelationship and SourceLink, mostly through QueryIds and QueryRows from
 * the base provider. Conditions are kept as string constants (ParentLinks, Living, Adult,
 * HasEmail) and spliced into larger statements, so each caller must pass their positional
 * parameters in the same order as the placeholders appear in the final text. Family queries walk
 * ParentLinks with recursive CTEs, and Kinship turns the same links plus couples into an in-memory
 * graph for the family circle provider. Slower work (sorted and family-circle providers, duplicate
 * search) is started on Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// People (the Person table). Parents are the two people of every relationship a child is
    /// linked to through ChildRelationship; "living" is the stored-column form of
    /// IDbPerson.IsLiving: no death date, death place or death-related fact, born within 120
    /// years and not married more than 100 years ago.
    /// </summary>
    public class SQLitePersonProvider : SQLiteDataObjectProvider, IPersonProvider, IPersonProviderExtended, IPersonProviderForReports
    {
        /// <summary>Fact types that mean a person has died besides the death fact itself (DbFactManager).</summary>
        private static readonly object[] DeathRelatedFactTypes = { 20, 13, 31, 57 };

        /// <summary>
        /// Fact type whose Text holds an email address; used by HasEmail and GetPersonsEmailFacts.
        /// </summary>
        private const int EmailFactType = 50;

        /// <summary>
        /// Age in years at which a person counts as adult; AdultYear subtracts it from the current
        /// UTC year.
        /// </summary>
        private const int AdultAge = 18;

        /// <summary>(child, parent) of every parent link.</summary>
        internal const string ParentLinks =
            "SELECT c.PersonID AS Child, r.Person1ID AS Parent FROM ChildRelationship c JOIN Relationship r ON r.ID = c.RelationshipID WHERE r.Person1ID > 0 " +
            "UNION ALL SELECT c.PersonID, r.Person2ID FROM ChildRelationship c JOIN Relationship r ON r.ID = c.RelationshipID WHERE r.Person2ID > 0";

        public SQLitePersonProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Person).Table)
        {
        }

        /// <summary>
        /// Value written in LinkTableID when a fact, source link, note or web link belongs directly
        /// to a person.
        /// </summary>
        private static int PersonTable => (int)NextDbUtil.TableID.Person;

        /// <summary>The lowest person id not ignored; 0 when there is none.</summary>
        public long GetFirstPerson(long[] ignoreIds)
        {
            // The ids are passed as one text parameter from IdList and expanded by json_each; an
            // empty list excludes nothing, and 0 comes back when every person is ignored or the
            // table is empty.
            IList<long> ids = QueryIds("SELECT ID FROM Person WHERE ID NOT IN (SELECT value FROM json_each(?)) ORDER BY ID LIMIT 1", IdList(ignoreIds));
            return ids.Count == 0 ? 0 : ids[0];
        }

        /// <summary>People cited by the citation directly or through one of their facts.</summary>
        public IList<long> GetPeopleAssociatedWithSource(int sourceId)
        {
            // The first part takes citations linked to a person, the second those linked to a fact
            // owned by a person; UNION removes a person found both ways, and ORDER BY 1 sorts the
            // merged ids.
            return QueryIds(
                "SELECT l.LinkID FROM SourceLink l WHERE l.SourceID = ? AND l.LinkTableID = ? " +
                "UNION SELECT f.LinkID FROM SourceLink l JOIN Fact f ON f.ID = l.LinkID WHERE l.SourceID = ? AND l.LinkTableID = ? AND f.LinkTableID = ? ORDER BY 1",
                sourceId, PersonTable, sourceId, (int)NextDbUtil.TableID.Fact, PersonTable);
        }

        public void ProcessObjectID(Action<long> callback, string filter, bool ignorePersonIDsFilter)
        {
            // The result is only ordered by ID when no filter is given; with a filter the order is
            // whatever the filtered query returns.
            foreach (long id in QueryIds("SELECT ID FROM Person" + Where(filter) + (string.IsNullOrWhiteSpace(filter) ? " ORDER BY ID" : string.Empty)))
            {
                callback(id);
            }
        }

        /// <summary>Stores the order of the people in their Sequence column; progress gets the percentage done.</summary>
        public void SaveSortedPeople(IEnumerable<long> personIds, Action<int> progress)
        {
            List<long> ids = personIds.ToList();
            // One transaction for the whole list, so a failure part way leaves no Sequence values
            // changed.
            using (IDQTransaction transaction = Storage.BeginTransaction(false, null))
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    Execute("UPDATE Person SET Sequence = ? WHERE ID = ?", i + 1, ids[i]);
                    // Integer percentage after each row: with 3 ids it reports 33, 66, 100. An
                    // empty list never enters the loop, so there is no division by zero and no
                    // progress call.
                    progress?.Invoke((i + 1) * 100 / ids.Count);
                }
                transaction.Commit();
            }
        }

        public IDictionary<string, int> GetPersonFamilyNameUsage()
        {
            // Grouping is on the exact stored text, so each family name appears once as a key;
            // empty and null names are left out.
            return QueryRows("SELECT FamilyName, COUNT(*) FROM Person WHERE IFNULL(FamilyName, '') <> '' GROUP BY FamilyName ORDER BY FamilyName")
                .ToDictionary(r => (string)r[0], r => (int)SQLiteValues.ToInt64(r[1]));
        }

        #region Living

        public IEnumerable<long> GetIsLivingPersonIds()
        {
            // LivingParameters supplies the seven values for Living's placeholders in order.
            return QueryIds("SELECT ID FROM Person p WHERE " + Living + " ORDER BY ID", LivingParameters());
        }

        public IEnumerable<long> GetIsLivingAdultOrHasEmailPersonIds()
        {
            // Parameter order must follow the text: the seven Living values, then AdultYear for
            // Adult, then the person table and EmailFactType for HasEmail.
            return QueryIds("SELECT ID FROM Person p WHERE " + Living + " AND (" + Adult + " OR " + HasEmail + ") ORDER BY ID",
                LivingParameters().Concat(new object[] { AdultYear(), PersonTable, EmailFactType }).ToArray());
        }

        public IEnumerable<long> GetIsLivingAdultPersonIds()
        {
            return QueryIds("SELECT ID FROM Person p WHERE " + Living + " AND " + Adult + " ORDER BY ID",
                LivingParameters().Concat(new object[] { AdultYear() }).ToArray());
        }

        public Tuple<IList<long>, IList<long>> GetIsLivingAdultOrHasEmailAndIsLivingPersonIds()
        {
            // Runs the two queries separately; the first list is always a subset of the second.
            return Tuple.Create((IList<long>)GetIsLivingAdultOrHasEmailPersonIds().ToList(), (IList<long>)GetIsLivingPersonIds().ToList());
        }

        /// <summary>The condition on the person p; its parameters are LivingParameters().</summary>
        private const string Living =
            "IFNULL(p.DeathDate, '') = '' AND IFNULL(p.DeathPlaceID, 0) = 0 AND IFNULL(p.BirthDateYear, 0) > ? " +
            "AND (IFNULL(p.MarriageDateYear, 0) = 0 OR p.MarriageDateYear > ?) " +
            "AND NOT EXISTS (SELECT 1 FROM Fact d WHERE d.LinkID = p.ID AND d.LinkTableID = ? AND d.FactTypeID IN (?, ?, ?, ?))";

        private static object[] LivingParameters()
        {
            int year = DateTime.UtcNow.Year;
            // With current year Y this gives Y-120 for the birth bound, Y-100 for the marriage
            // bound, the person table id, then the four death-related fact types. A person with no
            // birth year has 0, which is not above Y-120, so they are not counted as living; a
            // missing marriage year passes.
            return new object[] { year - 120, year - 100, PersonTable }.Concat(DeathRelatedFactTypes).ToArray();
        }

        /// <summary>The condition on the person p; its parameter is AdultYear().</summary>
        private const string Adult = "p.BirthDateYear <= ?";

        private static int AdultYear()
        {
            // Born in or before Y-18 counts as adult; an unknown birth year is stored or read as
            // null and fails the comparison.
            return DateTime.UtcNow.Year - AdultAge;
        }

        /// <summary>The condition on the person p; its parameters are the person table id and EmailFactType.</summary>
        private const string HasEmail = "EXISTS (SELECT 1 FROM Fact e WHERE e.LinkID = p.ID AND e.LinkTableID = ? AND e.FactTypeID = ? AND IFNULL(e.Text, '') <> '')";

        #endregion

        #region Years

        public List<int> GetAllSortedBirthDateYears(bool ascending, bool addAka, List<long> personIdFilter)
        {
            // Birth years come from the Person column, extra years from non-preferred facts on the
            // person.
            return SortedYears("BirthDateYear", FactTypeDataBirth, false, ascending, addAka, personIdFilter);
        }

        public List<int> GetAllSortedDeathDateYears(bool ascending, bool addAka, List<long> personIdFilter)
        {
            return SortedYears("DeathDateYear", FactTypeDataDeath, false, ascending, addAka, personIdFilter);
        }

        public List<int> GetAllSortedMarriageDateYears(bool ascending, bool addAka, List<long> personIdFilter)
        {
            // Marriage facts are owned by relationships, so onRelationships is true and the extra
            // years are looked up through the couple's partners.
            return SortedYears("MarriageDateYear", FactTypeDataMarriage, true, ascending, addAka, personIdFilter);
        }

        /// <summary>
        /// Fact type ids taken from the shared FactTypeData constants, not from this file.
        /// </summary>
        private static int FactTypeDataBirth => TaldaTor.Shared.FactTypeData.Birth;

        private static int FactTypeDataDeath => TaldaTor.Shared.FactTypeData.Death;

        private static int FactTypeDataMarriage => TaldaTor.Shared.FactTypeData.Marriage;

        /// <summary>
        /// Distinct years of the person column; with addAka also the years of the people's other
        /// (not preferred) facts of the type, on the person or, for marriages, on their couples.
        /// </summary>
        private List<int> SortedYears(string column, int factType, bool onRelationships, bool ascending, bool addAka, List<long> personIdFilter)
        {
            // "1 = 1" keeps the SQL shape the same when no filter is given; otherwise the ids are
            // one JSON text parameter.
            string people = personIdFilter == null ? "1 = 1" : "ID IN (SELECT value FROM json_each(?))";
            object[] filter = personIdFilter == null ? new object[0] : new object[] { IdList(personIdFilter) };
            // Zero and null years are skipped; the HashSet merges years that also appear among the
            // fact dates below.
            var years = new HashSet<int>(QueryIds("SELECT DISTINCT " + column + " FROM Person WHERE IFNULL(" + column + ", 0) <> 0 AND " + people, filter).Select(y => (int)y));
            if (addAka)
            {
                // In the relationship subquery both Relationship and Person have an ID column, so
                // the filter is rewritten to name Person.ID; the "1 = 1" form has nothing to
                // replace.
                string owners = onRelationships
                    ? "f.LinkTableID = ? AND f.LinkID IN (SELECT r.ID FROM Relationship r JOIN Person ON Person.ID IN (r.Person1ID, r.Person2ID) WHERE " + people.Replace("ID IN", "Person.ID IN") + ")"
                    : "f.LinkTableID = ? AND f.LinkID IN (SELECT ID FROM Person WHERE " + people + ")";
                // Order matches the placeholders: FactTypeID, then LinkTableID, then the optional
                // id list inside owners.
                var parameters = new List<object> { factType, onRelationships ? (int)NextDbUtil.TableID.Relationship : PersonTable };
                parameters.AddRange(filter);
                foreach (object[] row in QueryRows("SELECT f.Date FROM Fact f WHERE f.FactTypeID = ? AND f.Preferred = 0 AND IFNULL(f.Date, '') <> '' AND " + owners, parameters.ToArray()))
                {
                    // Fact dates are stored encoded; they are decoded and validated, and only a
                    // known, non-zero year is added.
                    int? year = DateValidator.Validate(((string)row[0]).DecodeDate()).Item1.Year;
                    if (year.HasValue && year.Value != 0)
                    {
                        years.Add(year.Value);
                    }
                }
            }
            // Sorting happens after merging, so column and fact years are interleaved correctly.
            return ascending ? years.OrderBy(y => y).ToList() : years.OrderByDescending(y => y).ToList();
        }

        #endregion

        public Task<ISortedPersonDataProvider> GetSortedPeopleWithAKAEntities(IEnumerable<SortDescriptor> sortDescriptors)
        {
            // Building the sorted provider runs off the caller's thread; the descriptors are
            // copied to a list first.
            return Task.Run<ISortedPersonDataProvider>(() => new SQLitePersonWithAkaSortedProvider(this, sortDescriptors.ToList()));
        }

        /// <summary>
        /// Pairs of people with the same given and family name (ignoring case) whose birth years do
        /// not differ (or one is unknown): within this file, or this file against another tree file.
        /// The options carry nothing to choose from; the other file's password is not needed
        /// because tree files are not encrypted.
        /// </summary>
        public Task QuickFindDuplicates(QuickSearchParameters options, Func<long, long, bool> completion, string fileDatabaseName, string fileDatabasePassword)
        {
            return Task.Run(() =>
            {
                // The names must be equal and non-null on both sides, since comparing null gives
                // no match; the concatenation check also drops people with both names empty. Birth
                // years match when equal or when either is unknown (0 or null).
                const string match = "a.GivenName = b.GivenName COLLATE NOCASE AND a.FamilyName = b.FamilyName COLLATE NOCASE " +
                                     "AND IFNULL(a.GivenName, '') || IFNULL(a.FamilyName, '') <> '' " +
                                     "AND (IFNULL(a.BirthDateYear, 0) = 0 OR IFNULL(b.BirthDateYear, 0) = 0 OR a.BirthDateYear = b.BirthDateYear)";
                if (string.IsNullOrEmpty(fileDatabaseName))
                {
                    // Within one file, a.ID < b.ID reports each pair once and never pairs a person
                    // with themselves.
                    Report(QueryRows("SELECT a.ID, b.ID FROM Person a JOIN Person b ON a.ID < b.ID AND " + match + " ORDER BY a.ID, b.ID"), completion);
                    return;
                }
                // The other file is attached under the alias other so one statement can join
                // main.Person with other.Person.
                Execute("ATTACH DATABASE ? AS other", fileDatabaseName);
                try
                {
                    // Ids in each pair belong to different files, so no a.ID < b.ID rule is used
                    // and the same id on both sides can match.
                    Report(QueryRows("SELECT a.ID, b.ID FROM main.Person a JOIN other.Person b ON " + match + " ORDER BY a.ID, b.ID"), completion);
                }
                finally
                {
                    // Detach runs even when the query or a callback throws, so the alias is free
                    // for the next call.
                    Execute("DETACH DATABASE other");
                }
            });
        }

        private static void Report(List<object[]> pairs, Func<long, long, bool> completion)
        {
            foreach (object[] pair in pairs)
            {
                // The callback returns false to stop; the remaining pairs are not reported.
                if (!completion(SQLiteValues.ToInt64(pair[0]), SQLiteValues.ToInt64(pair[1])))
                {
                    return;
                }
            }
        }

        #region Family

        public List<long> GetAllDescendants(int parentId)
        {
            // The descendants of the person, without the person.
            return Descendants(parentId).ToList();
        }

        public IEnumerable<long> GetAncestorsByRootPersonId(int rootPersonId)
        {
            // The root is put first, followed by its ancestors.
            return Ancestors(rootPersonId).Prepend(rootPersonId).ToList();
        }

        public IEnumerable<long> GetDescendantsByRootPersonId(int rootPersonId)
        {
            return Descendants(rootPersonId).Prepend(rootPersonId).ToList();
        }

        public IEnumerable<long> GetAncestorsDescendantsByRootPersonId(int rootPersonId)
        {
            // Union drops people that are both ancestor and descendant, and the root is put in
            // front.
            return Ancestors(rootPersonId).Union(Descendants(rootPersonId)).Prepend(rootPersonId).ToList();
        }

        /// <summary>
        /// The grandparent reached by the first two flags (true: through the father, false: the
        /// mother) and that grandparent's ancestors; with includeDescendants also the
        /// grandparent's descendants other than the root's own line. Without includeDescendants the
        /// first quarter (father's father) also holds the root person.
        /// </summary>
        public IEnumerable<long> GetFourColorAncestorsByRootPersonId(int rootPersonId, bool firstFather, bool secondFather, bool thirdFather, bool fourthFather, bool includeDescendants)
        {
            // The root is only in the father's-father quarter and only when descendants are not
            // added. Example: firstFather true, secondFather false yields the father's mother and
            // her ancestors, without the root.
            var result = firstFather && secondFather && !includeDescendants ? new List<long> { rootPersonId } : new List<long>();
            long parent = Parent(rootPersonId, firstFather);
            // No first parent means no grandparent; the result then holds only the root (father's
            // father quarter) or nothing.
            long grandParent = parent == 0 ? 0 : Parent(parent, secondFather);
            if (grandParent == 0)
            {
                return result;
            }
            result.Add(grandParent);
            result.AddRange(Ancestors(grandParent));
            if (includeDescendants)
            {
                // The root and its ancestors are the root's own line; they are removed so the
                // grandparent's descendants add only other branches.
                var line = new HashSet<long>(Ancestors(rootPersonId)) { rootPersonId };
                result.AddRange(Descendants(grandParent).Where(id => !line.Contains(id)));
            }
            // Distinct removes people reached through more than one path, keeping first positions.
            return result.Distinct().ToList();
        }

        /// <summary>The father (or mother) of the person by the preferred parents first: the partner of that sex, else Person1 (Person2).</summary>
        private long Parent(long personId, bool father)
        {
            // The preferred child link wins; among equals the lowest ChildRelationship id is used,
            // and only one relationship is read.
            List<object[]> rows = QueryRows(
                "SELECT r.Person1ID, r.Person2ID, p1.Sex, p2.Sex FROM ChildRelationship c JOIN Relationship r ON r.ID = c.RelationshipID " +
                "LEFT JOIN Person p1 ON p1.ID = r.Person1ID LEFT JOIN Person p2 ON p2.ID = r.Person2ID WHERE c.PersonID = ? ORDER BY c.Preferred DESC, c.ID LIMIT 1", personId);
            if (rows.Count == 0)
            {
                return 0;
            }
            long p1 = rows[0][0] == null ? 0 : SQLiteValues.ToInt64(rows[0][0]);
            long p2 = rows[0][1] == null ? 0 : SQLiteValues.ToInt64(rows[0][1]);
            // Sex is compared as the text of the enum value, so a stored numeric sex matches; a
            // null sex becomes empty text and matches neither.
            string male = ((int)Sex.Male).ToString();
            string female = ((int)Sex.Female).ToString();
            // The partners are swapped when Person1 is female or Person2 is male. Example: asking
            // for the father when Person1 is female gives swapped true, so father != swapped is
            // false and Person2 is returned.
            bool swapped = Convert.ToString(rows[0][2]) == female || Convert.ToString(rows[0][3]) == male;
            return father != swapped ? p1 : p2;
        }

        private IList<long> Ancestors(long personId)
        {
            // UNION in the recursive part drops people already reached, so cycles in parent links
            // end; the starting person is removed from the result.
            return QueryIds("WITH RECURSIVE link(Child, Parent) AS (" + ParentLinks + "), anc(ID) AS (SELECT ? UNION SELECT link.Parent FROM link JOIN anc ON link.Child = anc.ID) " +
                            "SELECT ID FROM anc WHERE ID <> ?", personId, personId);
        }

        private IList<long> Descendants(long personId)
        {
            // Same walk as Ancestors in the other direction, from parent to child.
            return QueryIds("WITH RECURSIVE link(Child, Parent) AS (" + ParentLinks + "), des(ID) AS (SELECT ? UNION SELECT link.Child FROM link JOIN des ON link.Parent = des.ID) " +
                            "SELECT ID FROM des WHERE ID <> ?", personId, personId);
        }

        /// <summary>Parents, children and spouses of every person: the steps of the family circle.</summary>
        internal Dictionary<long, HashSet<long>> Kinship()
        {
            // Each edge is added both ways, so the map is symmetric: a person's set holds parents,
            // children and partners.
            var steps = new Dictionary<long, HashSet<long>>();
            Action<long, long> add = (a, b) =>
            {
                HashSet<long> set;
                if (!steps.TryGetValue(a, out set))
                {
                    steps.Add(a, set = new HashSet<long>());
                }
                set.Add(b);
            };
            // Parent links give (child, parent); the couple part adds partners, only when both are
            // set.
            foreach (object[] row in QueryRows(ParentLinks + " UNION ALL SELECT Person1ID, Person2ID FROM Relationship WHERE Person1ID > 0 AND Person2ID > 0"))
            {
                long a = SQLiteValues.ToInt64(row[0]);
                long b = SQLiteValues.ToInt64(row[1]);
                add(a, b);
                add(b, a);
            }
            return steps;
        }

        public Task<IFamilyCircleSortedProvider> GetFamilyCirclePeople(long personId, int familyCircleLevel, SortDescriptor sortDescriptor)
        {
            // The family circle provider is built on a worker task; it uses this provider, for
            // example through Kinship.
            return Task.Run<IFamilyCircleSortedProvider>(() => new SQLiteFamilyCircleSortedProvider(this, personId, familyCircleLevel, sortDescriptor));
        }

        #endregion

        #region Links

        public IEnumerable<long> GetPersonIdsByFactId(int factId)
        {
            // A person fact gives its owner; a relationship fact gives both partners. UNION
            // removes duplicates.
            return QueryIds("SELECT LinkID FROM Fact WHERE ID = ? AND LinkTableID = ? " +
                            "UNION SELECT r.Person1ID FROM Fact f JOIN Relationship r ON r.ID = f.LinkID WHERE f.ID = ? AND f.LinkTableID = ? AND r.Person1ID > 0 " +
                            "UNION SELECT r.Person2ID FROM Fact f JOIN Relationship r ON r.ID = f.LinkID WHERE f.ID = ? AND f.LinkTableID = ? AND r.Person2ID > 0",
                factId, PersonTable, factId, (int)NextDbUtil.TableID.Relationship, factId, (int)NextDbUtil.TableID.Relationship);
        }

        public IEnumerable<long> GetPersonIdsByNoteId(int noteId)
        {
            // Notes and web links both use LinkID/LinkTableID, so they share LinkedPeople.
            return LinkedPeople("Note", noteId);
        }

        public IEnumerable<long> GetPersonIdsByWebLinkId(int webLinkId)
        {
            return LinkedPeople("WebLink", webLinkId);
        }

        public IEnumerable<long> GetPersonIdsByTagId(int tagId)
        {
            return TaggedIds(tagId, PersonTable);
        }

        public IEnumerable<long> GetPersonIdsByPreferedMediaID(int mediaId)
        {
            // The people whose preferred media file is the given one, by id.
            return QueryIds("SELECT ID FROM Person WHERE PreferredMediaFileID = ? ORDER BY ID", mediaId);
        }

        public IEnumerable<long> GetPersonIdsWithCroppedProfiles()
        {
            return QueryIds("SELECT ID FROM Person WHERE IFNULL(PreferredMediaFileID, 0) <> 0 AND IFNULL(PreferredMediaFileCrop, '') <> '' ORDER BY ID");
        }

        /// <summary>The person a row of a LinkID/LinkTableID table (note, web link) belongs to, directly or through a fact.</summary>
        private IList<long> LinkedPeople(string table, long id)
        {
            // Parameter order: id and person table for the direct link, then id, fact table and
            // person table for the link through a fact.
            return QueryIds("SELECT t.LinkID FROM " + Q(table) + " t WHERE t.ID = ? AND t.LinkTableID = ? " +
                            "UNION SELECT f.LinkID FROM " + Q(table) + " t JOIN Fact f ON f.ID = t.LinkID WHERE t.ID = ? AND t.LinkTableID = ? AND f.LinkTableID = ?",
                id, PersonTable, id, (int)NextDbUtil.TableID.Fact, PersonTable);
        }

        public IDictionary<long, IList<string>> GetPersonsEmailFacts(Predicate<string> isEmailValid)
        {
            var result = new Dictionary<long, IList<string>>();
            // Rows come in LinkID then ID order, so each person's addresses keep their fact order.
            foreach (object[] row in QueryRows("SELECT LinkID, Text FROM Fact WHERE LinkTableID = ? AND FactTypeID = ? AND IFNULL(Text, '') <> '' ORDER BY LinkID, ID", PersonTable, EmailFactType))
            {
                string text = (string)row[1];
                // A null predicate accepts every address; rejected addresses are skipped, and a
                // person with none accepted gets no entry.
                if (isEmailValid != null && !isEmailValid(text))
                {
                    continue;
                }
                long personId = SQLiteValues.ToInt64(row[0]);
                IList<string> list;
                if (!result.TryGetValue(personId, out list))
                {
                    result.Add(personId, list = new List<string>());
                }
                list.Add(text);
            }
            return result;
        }

        /// <summary>
        /// For the people: how many of them are cited, how many citation links point at them or
        /// their facts, and how many of those citations are linked to nothing else.
        /// </summary>
        public (long personsAtSourcesCount, long referencesAtSourceCitationsCount, long referencesAtSourceCitationsToPersonsFilesCount) GetOrphanedReferencesData(IEnumerable<long> personsIds)
        {
            string ids = IdList(personsIds);
            // For each source link pointing at one of the people or at a fact owned by one of
            // them, this yields the link id, its source and the person, using the fact's owner
            // when the link is to a fact.
            const string links =
                "SELECT l.ID, l.SourceID, CASE WHEN l.LinkTableID = ? THEN l.LinkID ELSE f.LinkID END AS PersonID FROM SourceLink l LEFT JOIN Fact f ON l.LinkTableID = ? AND f.ID = l.LinkID AND f.LinkTableID = ? " +
                "WHERE (l.LinkTableID = ? AND l.LinkID IN (SELECT value FROM json_each(?))) OR (l.LinkTableID = ? AND f.LinkID IN (SELECT value FROM json_each(?)))";
            // Seven values in placeholder order; the JSON id list is used twice.
            object[] parameters = { PersonTable, (int)NextDbUtil.TableID.Fact, PersonTable, PersonTable, ids, (int)NextDbUtil.TableID.Fact, ids };
            // The third count takes sources all of whose links are in mine. Example: a source
            // linked to person A and to A's birth fact and to nothing else gives 1 person, 2 links
            // and 1 source.
            List<object[]> rows = QueryRows(
                "WITH mine AS (" + links + ") SELECT (SELECT COUNT(DISTINCT PersonID) FROM mine), (SELECT COUNT(*) FROM mine), " +
                "(SELECT COUNT(DISTINCT SourceID) FROM mine WHERE NOT EXISTS (SELECT 1 FROM SourceLink o WHERE o.SourceID = mine.SourceID AND o.ID NOT IN (SELECT ID FROM mine)))",
                parameters);
            // An aggregate-only select always returns one row, so rows[0] exists even when nothing
            // matches.
            return (SQLiteValues.ToInt64(rows[0][0]), SQLiteValues.ToInt64(rows[0][1]), SQLiteValues.ToInt64(rows[0][2]));
        }

        public IDictionary<Guid, long> GetPersonIdsByGuids(Guid[] personGuids)
        {
            var result = new Dictionary<Guid, long>();
            // Distinct stops a repeated guid from adding the same key twice; guids with no person
            // are left out of the result.
            foreach (Guid guid in personGuids.Distinct())
            {
                // The guid is converted to the stored column form before it is compared.
                IList<long> ids = QueryIds("SELECT ID FROM Person WHERE PersonGUID = ? LIMIT 1", SQLiteValues.ToDb(guid, ColumnType.Guid));
                if (ids.Count > 0)
                {
                    result.Add(guid, ids[0]);
                }
            }
            return result;
        }

        public bool ListContainsGuidsWhichAreNotInPersonGUIDs(IList<Guid> personGuids)
        {
            // True when some guid is unknown: 3 distinct guids with 2 found gives true.
            return personGuids.Distinct().Count() > GetPersonIdsByGuids(personGuids.ToArray()).Count;
        }

        #endregion

        #region Sorted lists

        public IList<Tuple<long, string>> GetSortedListIDAndFamNamesByCustomSexOrder(IList<string> customSexOrder, SortDescriptor[] additionalSortDescriptors)
        {
            // Keeps the id and family name of each tuple from the longer query.
            return GetSortedListIDFamNamesAndSexByCustomSexOrder(customSexOrder, additionalSortDescriptors).Select(t => Tuple.Create(t.item1, t.item2)).ToList();
        }

        /// <summary>
        /// (ID, FamilyName, Sex, FullName) of every person, ordered by the position of the stored
        /// sex in customSexOrder (sexes not listed last), then by the additional descriptors.
        /// </summary>
        public IList<(long item1, string item2, string item3, string item4)> GetSortedListIDFamNamesAndSexByCustomSexOrder(IList<string> customSexOrder, SortDescriptor[] additionalSortDescriptors)
        {
            // The sorted provider orders the rowids by the additional descriptors and is disposed
            // when the list is built.
            using (var sorted = new SQLiteSortedDataProvider(this, QuotedTable + ".rowid", QuotedTable, null, null, additionalSortDescriptors ?? new SortDescriptor[0]))
            {
                // One snapshot of every person, keyed by id, supplies the columns and the sex for
                // ranking.
                Dictionary<long, object[]> people = QueryRows("SELECT ID, FamilyName, Sex, FullName FROM Person").ToDictionary(r => SQLiteValues.ToInt64(r[0]));
                Func<long, int> sexRank = id =>
                {
                    int rank = customSexOrder.IndexOf(Convert.ToString(people[id][2]));
                    // Sexes not in customSexOrder get int.MaxValue and sort last.
                    return rank < 0 ? int.MaxValue : rank;
                };
                // Ids not in the snapshot are dropped; OrderBy is stable, so within each sex rank
                // the descriptor order is kept.
                return sorted.GetOrderedIDs().Where(people.ContainsKey).OrderBy(sexRank)
                    .Select(id => (id, people[id][1] as string, Convert.ToString(people[id][2]), people[id][3] as string)).ToList();
            }
        }

        #endregion

        #region Reports

        public IEnumerable<IDataObject> GetAllPersonsForSurmaneReport()
        {
            // Case-insensitive family and given name order, with ID deciding ties so the order is
            // fixed.
            return QueryObjects("ORDER BY FamilyName COLLATE NOCASE, GivenName COLLATE NOCASE, ID");
        }

        public IEnumerable<IDataObject> GetAllPersonsForListOfIndividualsReport()
        {
            // Case-insensitive order by the reversed full name, ID deciding ties; the next two
            // reports use the same order.
            return QueryObjects("ORDER BY FullNameReversed COLLATE NOCASE, ID");
        }

        public IEnumerable<IDataObject> GetAllPersonsForDataErrorsReport()
        {
            return QueryObjects("ORDER BY FullNameReversed COLLATE NOCASE, ID");
        }

        public IEnumerable<IDataObject> GetAllPersonsForLdsSummaryReport()
        {
            return QueryObjects("ORDER BY FullNameReversed COLLATE NOCASE, ID");
        }

        #endregion
    }
}
