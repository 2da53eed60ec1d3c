/*
 * Tests of sorted person lists, dynamic filters, coloured groups and the filter SQL generator, run
 * against a tree file. FilterTree sits on the TestTree base and records each added person under
 * their given name. It turns test JSON into ExpandoObjects, replacing "@Name" values with person
 * ids, and maps result ids back to a sorted string of given names. SortedListsAndFiltersTests gets
 * a fresh FilterTree for each test instance. FilterSqlTests shares one FamilyTree fixture across
 * all its rows: each row generates SQL from JSON, runs it, and compares the names selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DB.SQLite;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>A tree file opened through the library's start, with helpers that add people, couples and filters.</summary>
    public sealed class FilterTree : TestTree
    {
        public FilterTree()
        {
            Filters = Db.DbDynamicFilterManager;
        }

        /// <summary>Made first, so it hears the saves that follow.</summary>
        public IDbDynamicFilterManager Filters { get; }

        public Dictionary<string, IDbPerson> People { get; } = new Dictionary<string, IDbPerson>();

        public IDbPerson Add(string given, string surname, string birth = null, string place = null)
        {
            // AddPerson, AddFact, Marry and Db come from the TestTree base class.
            IDbPerson person = AddPerson(given, surname);
            // A person added without a birth keeps only a name, which the filter rows rely on for
            // their "no birth" cases; place may stay null even when a birth is given.
            if (birth != null)
            {
                AddFact(person, FactTypeData.Birth, birth, place);
            }
            // Saved once, after the optional birth fact is attached, so a single save covers the
            // person and the fact.
            person.Save();
            People[given] = person;
            return person;
        }

        public void AddChild(IDbRelationship couple, IDbPerson child)
        {
            // The child relationship is created from the couple and then set as the child's
            // preferred one, so filters walking parent links find this couple.
            Db.DbChildRelationshipManager.SetPreferredChildRelationship(child, child.CreateChildRelationship(couple));
        }

        /// <summary>A custom filter with one item made from the JSON ("@Name" values are person ids), refreshed.</summary>
        public int AddFilter(string json)
        {
            dynamic expando = Expando(json);
            // Creates an empty custom filter with no person ids; its ID is the key the item below
            // is attached to.
            int id = Filters.AddDynamicFilter(new long[0], "filter", DynamicFilterType.Custom, 0, null, false, false).ID;
            // The item stores the expando twice, as serialized JSON and as generated SQL, plus the
            // invalidating-tables value cast to long; all three come from the same object, so they
            // describe the same condition.
            Db.DbDynamicFilterItemManager.AddDynamicFilterItem(id, JsonConvert.SerializeObject(expando), new SQLGenerator(Db).GenerateSQL(expando), 0, 0, 0,
                (long)new InvalidatingTablesGenerator(null).GetInvalidatingTables(expando), 0);
            // Refreshing builds the result set here, so callers can read GetDynamicFilterPersons
            // at once; the invalidation test shows that reading is not ready again until the next
            // refresh.
            Filters.RefreshFilter(id);
            return id;
        }

        /// <summary>The JSON as an ExpandoObject with int numbers, as the program builds it.</summary>
        public ExpandoObject Expando(string json)
        {
            // The numbers become int, not the 64-bit integers JObject would give, matching how the
            // program builds the object.
            var result = new ExpandoObject();
            foreach (JProperty property in JObject.Parse(json).Properties())
            {
                JToken value = property.Value;
                // A string starting with "@" becomes the ID of the person added under that given
                // name, and an unknown name throws KeyNotFoundException. Other strings stay text,
                // integers become int and booleans bool. Any other token type, such as null or a
                // float, becomes null because text is null for it. Example: {Type: 4, PersonID:
                // '@Gus'} gives Type = 4 and PersonID = Gus's ID, while PersonID: 999999 stays the
                // int 999999.
                string text = value.Type == JTokenType.String ? (string)value : null;
                ((IDictionary<string, object>)result)[property.Name] =
                    text != null && text.StartsWith("@") ? People[text.Substring(1)].ID
                    : value.Type == JTokenType.Integer ? (int)value
                    : value.Type == JTokenType.Boolean ? (object)(bool)value
                    : text;
            }
            return result;
        }

        /// <summary>The given names of the people, sorted, space-separated.</summary>
        public string Names(IEnumerable<long> ids)
        {
            // Duplicate ids are removed first, then each id is mapped to the given name it was
            // added under and sorted ordinally. Example: the ids of Gwen, Gus and Gus give "Gus
            // Gwen", and an empty sequence gives "". An id of a person not in People makes First
            // throw InvalidOperationException.
            return string.Join(" ", ids.Distinct().Select(id => People.First(p => p.Value.ID == id).Key).OrderBy(n => n, StringComparer.Ordinal));
        }
    }

    /// <summary>Sorted and searchable person lists and dynamic filters, each job through the library's start.</summary>
    public class SortedListsAndFiltersTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test and disposes it afterwards,
        /// so every test works on a tree of its own.
        /// </summary>
        private readonly FilterTree _tree = new FilterTree();

        public void Dispose()
        {
            _tree.Dispose();
        }

        private IDbUpdatablePersonSortedList Sorted(PersonSortOrder order)
        {
            // One sort criterion is passed as the single tuple; Result blocks the test thread
            // until the list is built.
            return _tree.Db.DbPersonManager.GetSortedBySortOrder(new[] { Tuple.Create(order, true, (object)null) }).Result;
        }

        /// <summary>The given names of the list's people in list order.</summary>
        private string InOrder(IDbUpdatablePersonSortedList list)
        {
            // Unlike Names, this keeps the list's order and does not remove duplicates, so it
            // shows exactly the sequence the list holds.
            return string.Join(" ", list.GetOrderedIDs().Select(id => _tree.People.First(p => p.Value.ID == id).Key));
        }

        [Fact]
        public void PeopleSortByGivenNameSurnameAndBirthDate()
        {
            // The given names, surnames and birth years are chosen so that each sort gives a
            // different order: given names Ann, Bob, Carl; surnames Adams (Carl), Jones (Bob),
            // Smith (Ann); births 1900 (Bob), 1925 (Carl), 1950 (Ann).
            _tree.Add("Carl", "Adams", "1925");
            _tree.Add("Ann", "Smith", "1950");
            _tree.Add("Bob", "Jones", "1900");

            Assert.Equal("Ann Bob Carl", InOrder(Sorted(PersonSortOrder.GivenName)));
            Assert.Equal("Carl Bob Ann", InOrder(Sorted(PersonSortOrder.FamilyName)));
            Assert.Equal("Bob Carl Ann", InOrder(Sorted(PersonSortOrder.BirthDate)));
            // With these names the reversed-formatter sort comes out the same as the surname
            // order.
            Assert.Equal("Carl Bob Ann", InOrder(Sorted(PersonSortOrder.PersonNameFormatterFunctionReversed)));
        }

        [Fact]
        public async System.Threading.Tasks.Task SearchableListFindsAPrefixAmongSimilarNames()
        {
            long smith = _tree.Add("John", "Smith").ID;
            long smythe = _tree.Add("Jane", "Smythe").ID;
            _tree.Add("Bob", "Jones");
            IDbUpdatablePersonSortedList list = Sorted(PersonSortOrder.FamilyName);

            // "Smi" matches Smith but not Smythe, while the two-argument call with an empty first
            // value and "Sm" matches both.
            Assert.Equal(new[] { smith }, await list.FindAllPersonIdsWhereNamesContains("Smi"));
            Assert.Equal(new[] { smith, smythe }, await list.FindAllPersonIdsWhereNamesContains("", "Sm"));
            // The "%" pattern is searched over the list's names. The first match is Smith's
            // position, and searching on from there gives -1 because no later name matches.
            Assert.Equal(list.IndexOf((int)smith), list.FindFirstIndexAmongName("% Smi%"));
            Assert.Equal(-1, list.FindNextIndexAmongName("% Smi%", list.IndexOf((int)smith)));
        }

        [Fact]
        public async System.Threading.Tasks.Task ListUpdatesAfterANewPersonIsSavedAndAfterAnEdit()
        {
            _tree.Add("Ann", "Lee");
            _tree.Add("Cid", "Lee");
            IDbUpdatablePersonSortedList list = Sorted(PersonSortOrder.GivenName);
            // The count is taken before Bob exists, so the later checks show that Update brings in
            // people saved after the list was built.
            Assert.Equal(2, list.Count);

            long bob = _tree.Add("Bob", "Lee").ID;
            await list.Update();

            Assert.Equal("Ann Bob Cid", InOrder(list));
            // Bob sorts between Ann and Cid, so the update puts him at index 1, and both IndexOf
            // and the indexer agree on that position.
            Assert.Equal(1, list.IndexOf((int)bob));
            Assert.Equal(bob, list[1].ID);

            IDbFact name = _tree.People["Ann"].GetFactPreferred(FactTypeData.Name);
            // Ann is renamed to Dan through her preferred name fact. Both the fact and the person
            // are saved before the update, and she moves to the end. InOrder still prints her
            // under the key "Ann".
            name.Text = PersonName.Encode("Dan", "Lee", null);
            name.Save();
            _tree.People["Ann"].Save();
            await list.Update();
            Assert.Equal("Bob Cid Ann", InOrder(list));
        }

        [Fact]
        public void FilterBornAfter1900ReturnsExactlyThoseBornAfter1900()
        {
            _tree.Add("Old", "A", "1850");
            // 3 Dec 1899 sits just before the 1900 boundary, and Unknown has no birth fact at all;
            // both must stay out, along with 1850.
            _tree.Add("Late", "B", "3 Dec 1899");
            _tree.Add("Mid", "C", "1950");
            _tree.Add("New", "D", "2001");
            _tree.Add("Unknown", "E");

            int filter = _tree.AddFilter("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 3, Value: '1900'}");

            Assert.Equal("Mid New", _tree.Names(_tree.Filters.GetDynamicFilterPersons(filter)));
        }

        [Fact]
        public void DescendantsFilterPicksUpANewGrandchildAfterInvalidation()
        {
            IDbRelationship parents = _tree.Marry(_tree.Add("Gus", "Hart"), _tree.Add("Gwen", "Hart"));
            IDbPerson child = _tree.Add("Cora", "Hart");
            _tree.AddChild(parents, child);
            IDbRelationship childCouple = _tree.Marry(_tree.Add("Sam", "Vale"), child);
            _tree.Add("Other", "Lone");
            int filter = _tree.AddFilter("{Type: 4, PersonID: '@Gus'}");
            // Gus's descendants set here holds his child Cora, Gus himself, his wife Gwen and
            // Cora's husband Sam, but not Other.
            Assert.Equal("Cora Gus Gwen Sam", _tree.Names(_tree.Filters.GetDynamicFilterPersons(filter)));
            int invalidated = 0;
            // The handler is attached after the first read, so only invalidations caused by adding
            // Kit are counted.
            _tree.Filters.DynamicFiltersInvalidated += (s, e) => invalidated++;

            // Adding Kit as Cora and Sam's child must raise the invalidation event and mark the
            // stored result as not ready; only RefreshFilter brings Kit into the result.
            _tree.AddChild(childCouple, _tree.Add("Kit", "Vale"));
            Assert.True(invalidated > 0);
            Assert.False(_tree.Filters.Get(filter).ResultSetIsReady);
            _tree.Filters.RefreshFilter(filter);

            Assert.Equal("Cora Gus Gwen Kit Sam", _tree.Names(_tree.Filters.GetDynamicFilterPersons(filter)));
        }

        [Fact]
        public void PersonInACustomGroupHasItsColour()
        {
            long p1 = _tree.Add("Ann", "Red").ID;
            long p2 = _tree.Add("Bob", "Red").ID;
            long p3 = _tree.Add("Cid", "None").ID;

            long group = _tree.Filters.CreateCustomGroup(new[] { p1, p2 }, Color.Red, "Red");

            // Colours are compared by ARGB value because Color equality also compares whether a
            // colour is a named one.
            Assert.Equal(new[] { Color.Red.ToArgb() }, _tree.Filters.GetColorsForPerson(p1).Select(c => c.ToArgb()));
            Assert.Empty(_tree.Filters.GetColorsForPerson(p3));
            // SetPersons replaces the group's members rather than adding to them, so Ann loses the
            // colour and Cid gains it.
            _tree.Filters.SetPersons(group, new[] { p3 });
            Assert.Empty(_tree.Filters.GetColorsForPerson(p1));
            Assert.Equal(new[] { Color.Red.ToArgb() }, _tree.Filters.GetColorsForPerson(p3).Select(c => c.ToArgb()));
            _tree.Filters.DeleteGroup(group);
            Assert.Empty(_tree.Filters.GetColorsForPerson(p3));
        }

        [Fact]
        public void GroupsOfAPersonAreTheOnesHoldingHim()
        {
            long gus = _tree.Add("Gus", "Hart").ID;
            long kit = _tree.Add("Kit", "Lane").ID;
            // Each filter is made for one person of the Descendants type. The lookup for Gus must
            // return only his group, not Kit's.
            long gusGroup = _tree.Filters.AddDynamicFilter(new[] { gus }, "Gus", DynamicFilterType.Descendants, gus, null, true, true).ID;
            _tree.Filters.AddDynamicFilter(new[] { kit }, "Kit", DynamicFilterType.Descendants, kit, null, true, true);

            Assert.Equal(new[] { gusGroup }, _tree.Filters.GetGroupsForPerson(gus, DynamicFilterType.Descendants).Select(g => g.ID));
        }

        [Fact]
        public void ColouredDescendantsGroupIsRebuiltAfterANewChild()
        {
            IDbRelationship parents = _tree.Marry(_tree.Add("Gus", "Hart"), _tree.Add("Gwen", "Hart"));
            _tree.AddChild(parents, _tree.Add("Cora", "Hart"));
            // The update event can arrive on another thread, so the test waits on an
            // AutoResetEvent for up to 10 seconds. Each WaitOne consumes the signal, so the second
            // wait needs a fresh update after Dan is added.
            var updated = new System.Threading.AutoResetEvent(false);
            _tree.Filters.DynamicFilterUpdated += (s, e) => updated.Set();

            // The colour group is created from Gus and the Descendants type without a person list;
            // its members come from the rebuilt filter, which is why Cora gets the colour only
            // after the update.
            long group = _tree.Filters.CreateColorGroupWoPersons(_tree.People["Gus"].ID, DynamicFilterType.Descendants, new[] { Color.Blue });
            Assert.True(updated.WaitOne(10000));
            Assert.Equal(new[] { Color.Blue.ToArgb() }, _tree.Filters.GetColorsForPerson(_tree.People["Cora"].ID).Select(c => c.ToArgb()));

            _tree.AddChild(parents, _tree.Add("Dan", "Hart"));
            Assert.True(updated.WaitOne(10000));
            Assert.Contains(_tree.People["Dan"].ID, _tree.Filters.GetDynamicFilterPersons((int)group));
            Assert.Equal(new[] { Color.Blue.ToArgb() }, _tree.Filters.GetColorsForPerson(_tree.People["Dan"].ID).Select(c => c.ToArgb()));
            // The group holds Gus too; the shown count leaves him out.
            Assert.Equal(2, _tree.Filters.GetAllGroups(true).Single().PersonsCount);
        }
    }

    /// <summary>
    /// John Smith (1850, Boston) and Mary Jones (12 Mar 1855, Paris) have Ann Smith (1880, Boston),
    /// who with Tom Brown (no birth) has Kid Brown (1905, no place); Lone Person has only a name.
    /// </summary>
    public sealed class FamilyTree : IDisposable
    {
        public FamilyTree()
        {
            Tree = new FilterTree();
            // The order matters: Ann must be added before the second Marry call reads
            // People["Ann"]. Tom is given no birth, and Kid no place, for the "missing" cases in
            // the SQL rows.
            IDbRelationship couple = Tree.Marry(Tree.Add("John", "Smith", "1850", "Boston"), Tree.Add("Mary", "Jones", "12 Mar 1855", "Paris"));
            Tree.AddChild(couple, Tree.Add("Ann", "Smith", "1880", "Boston"));
            IDbRelationship second = Tree.Marry(Tree.Add("Tom", "Brown"), Tree.People["Ann"]);
            Tree.AddChild(second, Tree.Add("Kid", "Brown", "1905"));
            Tree.Add("Lone", "Person");
        }

        public FilterTree Tree { get; }

        /// <summary>
        /// xUnit disposes the class fixture once, after every test in FilterSqlTests has run.
        /// </summary>
        public void Dispose()
        {
            Tree.Dispose();
        }
    }

    /// <summary>The SQL generator's branches and the way filter items combine, run on one family.</summary>
    public class FilterSqlTests : IClassFixture<FamilyTree>
    {
        /// <summary>
        /// All six given names in ordinal order, the result expected when an item selects everyone.
        /// </summary>
        private const string Everyone = "Ann John Kid Lone Mary Tom";
        /// <summary>
        /// Shared by every row and test in the class. Filters added by one test stay for later
        /// ones, but none of them add people, so the expected name lists still hold.
        /// </summary>
        private readonly FilterTree _tree;

        public FilterSqlTests(FamilyTree family)
        {
            _tree = family.Tree;
        }

        private string Select(params Tuple<string, int>[] items)
        {
            // Each (sql, operation) pair becomes one filter item for GetPersonsFromFilterData. The
            // int ids it returns are widened to long for Names.
            return _tree.Names(_tree.Filters.GetPersonsFromFilterData(items.ToList()).Select(id => (long)id));
        }

        private string Sql(string json)
        {
            // Only generates the SQL text; no filter or item is stored.
            return new SQLGenerator(_tree.Db).GenerateSQL(_tree.Expando(json));
        }

        [Theory]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 3, Value: '1860'}", "Ann Kid")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 2, Value: '1852'}", "John")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 1, Value: '1850'}", "Ann Kid Lone Mary Tom")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 3, Value: ''}", "Ann John Kid Mary")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 7}", "Ann John Kid Mary")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 4, Value: 'Mar'}", "Mary")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 1, Conditions: 9, Value: '1850'}", "")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 2, Conditions: 4, Value: 'bos'}", "Ann John")]
        [InlineData("{Type: 5, FactType: 2, FactTypeInfo: 2, Conditions: 6}", "Kid")]
        [InlineData("{Type: 9, Conditions: 5, Value: 'bos'}", "Mary")]
        [InlineData("{Type: 5, FactType: 1, Conditions: 4, Value: 'smith'}", "Ann John")]
        [InlineData("{Type: 5, FactType: 1, Conditions: 5, Value: 'smith'}", "Kid Lone Mary Tom")]
        [InlineData("{Type: 5, FactType: 1, Conditions: 4, Value: 'ann, tom', MatchAll: false}", "Ann Tom")]
        [InlineData("{Type: 5, FactType: 1, Conditions: 4, Value: 'ann, tom', MatchAll: true}", "")]
        [InlineData("{Type: 5, FactType: 1, Conditions: 4, Value: 'john smith'}", "John")]
        [InlineData("{Type: 5, FactType: 1, FactTypeInfo: 3, Conditions: 16, Value: 'jo'}", "John")]
        [InlineData("{Type: 5, FactType: 1, FactTypeInfo: 3, Conditions: 0, Value: 'mary /jones/'}", "Mary")]
        [InlineData("{Type: 5, FactType: 1, FactTypeInfo: 3, Conditions: 17, Value: 'o, ma', MatchAll: false}", "Mary")]
        [InlineData("{Type: 8, Conditions: 7}", "Ann John Kid Mary")]
        [InlineData("{Type: 7, Conditions: 26}", "Lone Tom")]
        [InlineData("{Type: 18, Conditions: 35, Value: '0'}", "Kid Lone")]
        [InlineData("{Type: 18, Conditions: 38, Value: '0'}", "Ann John Mary Tom")]
        [InlineData("{Type: 18, Conditions: 37, Value: '2'}", Everyone)]
        [InlineData("{Type: 21, Conditions: 0, PredefinedValue: 0}", "Ann John Mary Tom")]
        [InlineData("{Type: 21, Conditions: 1, PredefinedValue: 0}", "")]
        [InlineData("{Type: 19, Conditions: 0, PredefinedValue: 0}", "Ann Kid")]
        [InlineData("{Type: 4, PersonID: '@John'}", "Ann John Kid Mary Tom")]
        [InlineData("{Type: 4, PersonID: '@Tom'}", "Ann Kid Tom")]
        [InlineData("{Type: 3, PersonID: '@Kid', IncludeAllParents: true, IncludeAllSpouses: true, AncestorsGenerations: 5, DescendantsGenerations: 0}", "Ann John Kid Mary Tom")]
        [InlineData("{Type: 3, PersonID: '@Kid', IncludeAllParents: true, IncludeAllSpouses: true, AncestorsGenerations: 1, DescendantsGenerations: 0}", "Ann Kid Tom")]
        [InlineData("{Type: 3, PersonID: '@Ann', IncludeAllParents: true, IncludeAllSpouses: false, AncestorsGenerations: 1, DescendantsGenerations: 2}", "Ann John Kid Mary Tom")]
        [InlineData("{Type: 3, PersonID: '@John', IncludeAllParents: true, IncludeAllSpouses: true, AncestorsGenerations: 1, DescendantsGenerations: 1}", "John Mary")]
        [InlineData("{Type: 1, PersonID: '@Lone'}", "Lone")]
        [InlineData("{Type: 1, PersonID: '1;DROP TABLE Person'}", "")]
        [InlineData("{Type: 2}", Everyone)]
        [InlineData("{Type: 2, Name: 'saved'}", "")]
        [InlineData("{Type: 99}", "")]
        public void GeneratedSqlSelectsThePeople(string json, string expected)
        {
            // A single item with operation 0. Example: the '@John' row selects John, Mary, Ann,
            // Tom and Kid, leaving out only Lone; the 1860 row keeps Ann (1880) and Kid (1905).
            Assert.Equal(expected, Select(Tuple.Create(Sql(json), 0)));
        }

        [Theory]
        [InlineData(0, Everyone)]
        [InlineData(1, "Lone")]
        [InlineData(2, "Ann John Kid Mary Tom")]
        public void FilterItemsCombineByTheirOperation(int operation, string expected)
        {
            // The first item selects everyone and the second John's five descendants and spouses.
            // Operation 0 keeps all six, 1 leaves only Lone, the one person outside the second
            // set, and 2 keeps just the five.
            Assert.Equal(expected, Select(Tuple.Create(Sql("{Type: 2}"), 0), Tuple.Create(Sql("{Type: 4, PersonID: '@John'}"), operation)));
        }

        [Fact]
        public void ItemWithAPersonListSelectsTheListedPeople()
        {
            // The temporary list returns its key as a string, which is parsed back to an int to
            // copy the listed ids into the new item.
            string key = _tree.Filters.CreateTempFilterItemListWithIDs(new List<int> { _tree.People["Lone"].ID, _tree.People["Tom"].ID });
            int filter = _tree.Filters.AddDynamicFilter(new long[0], "list", DynamicFilterType.Custom, 0, null, false, false).ID;
            // This item has "{}" as JSON and an empty SQL string, so its people come only from the
            // copied list.
            int item = _tree.Db.DbDynamicFilterItemManager.AddDynamicFilterItem(filter, "{}", string.Empty, 0, 1, 0, 0L, 0);
            _tree.Db.DbDynamicFilterItemManager.CopyFilterItemList(int.Parse(key), item);

            _tree.Filters.RefreshFilter(filter);

            // The count is read from the item's list, and the filter's persons must match the same
            // two people.
            Assert.Equal(2, _tree.Filters.GetPersonsCountInFilterItemList(item));
            Assert.Equal("Lone Tom", _tree.Names(_tree.Filters.GetDynamicFilterPersons(filter)));
        }

        [Theory]
        [InlineData("{Type: 5, FactType: 2, Conditions: 3, Value: '1900'}", true, "In filter|Birth |after |1900")]
        [InlineData("{Type: 18, Conditions: 10, Value: '2'}", false, "Not in filter|Number of spouses |greater than |2")]
        [InlineData("{Type: 18, Conditions: 35, Value: '2'}", true, "In filter|Number of spouses |2")]
        [InlineData("{Type: 4, PersonID: '@John'}", true, "Descendants of|John Smith")]
        [InlineData("{Type: 1, PersonID: 999999}", false, "Exclude person|(deleted)")]
        [InlineData("{Type: 99}", true, null)]
        public void FilterItemTitles(string json, bool include, string expected)
        {
            // The identity translator leaves each title part untranslated, so the expected strings
            // are the generator's own texts joined with "|". A null sequence, as for Type 99, is
            // compared as null.
            IEnumerable<string> parts = FilterItemTitleGenerator.GenerateTitlePartsSequence(new TreeDataService(_tree.Db), _tree.Expando(json), include, 0, 0, (Func<string, string>)(t => t));
            Assert.Equal(expected, parts == null ? null : string.Join("|", parts));
        }

        /// <summary>The host's data service over the open tree (people and fact types by id).</summary>
        private sealed class TreeDataService : TaldaTor.Shared.Interfaces.IDataService, TaldaTor.Shared.Interfaces.IPersonDataSource, TaldaTor.Shared.Interfaces.IFactTypeDataSource
        {
            private readonly IVelbelioDatabaseNext _db;

            /// <summary>
            /// One object serves as the data service, the person source and the fact-type source;
            /// People and FactTypes both return it.
            /// </summary>
            public TreeDataService(IVelbelioDatabaseNext db)
            {
                _db = db;
            }

            public TaldaTor.Shared.Interfaces.IPersonDataSource People => this;

            public TaldaTor.Shared.Interfaces.IFactTypeDataSource FactTypes => this;

            public int GetPersonsCountInFilterItemList(int itemId) => _db.DbDynamicFilterManager.GetPersonsCountInFilterItemList(itemId);

            public TaldaTor.Shared.Interfaces.IPersonInfo Get(int id)
            {
                IDbPerson person = _db.DbPersonManager.Get(id);
                // A missing person, such as id 999999, gives null, which the title generator shows
                // as "(deleted)". Otherwise the name is built from the given and family names,
                // with null for the third part.
                return person == null ? null : new Info { Name = new PersonName(person.GivenName, person.FamilyName, null) };
            }

            /// <summary>
            /// Fact types come from the defaults for the id, not from the tree.
            /// </summary>
            public FactTypeData Get(TaldaTor.Shared.Interfaces.FactTypeID id) => FactTypeData.GetDefault(id);

            private sealed class Info : TaldaTor.Shared.Interfaces.IPersonInfo
            {
                public TaldaTor.Shared.Interfaces.IPersonName Name { get; set; }
            }
        }
    }
}
