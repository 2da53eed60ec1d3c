/*
 * Exercises the tree database through its managers: people and facts, couples, child links,
 * places, duplicates, relatives, filters, privacy, external IDs and groups. Add builds a person
 * from the inherited AddPerson and AddFact, Family builds a fixed three-generation tree, and Get
 * reloads a person by ID. Most tests write through one Db, call Reopen and then assert, so the
 * checks run against the tree as opened again rather than against objects still in memory. The
 * Rules region pins derived values such as the person summary and the living limits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Sort;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The people, family, fact and place jobs, each through the library's start on a temporary tree file, then the rules they rest on.</summary>
    public class PeopleAndFamiliesTests : TestTree
    {
        /// <summary>
        /// The sex fact holds the PersonSex value as number text, so a male reads back as "0". A
        /// birth fact is added only when a date or a place is given.
        /// </summary>
        private IDbPerson Add(string given, string surname, string birth = null, string place = null, PersonSex sex = PersonSex.SexMale)
        {
            IDbPerson person = AddPerson(given, surname);
            AddFact(person, FactTypeData.Sex, text: ((int)sex).ToString());
            if (birth != null || place != null)
            {
                AddFact(person, FactTypeData.Birth, birth, place);
            }
            return person;
        }

        /// <summary>
        /// Reads the person again by ID, so the asserts see what was stored rather than the
        /// instance that was changed.
        /// </summary>
        private IDbPerson Get(IDbPerson person) => Db.DbPersonManager.Get(person.ID);

        /// <summary>Grandparents, parents, a child and the child's spouse: {gf, gm, father, mother, child, spouse}.</summary>
        private IDbPerson[] Family()
        {
            IDbPerson gf = Add("George", "Smith", "1900"), gm = Add("Grace", "Brown", "1902", sex: PersonSex.SexFemale);
            IDbPerson father = Add("John", "Smith", "1930"), mother = Add("Mary", "Jones", "1932", sex: PersonSex.SexFemale);
            IDbPerson child = Add("Ann", "Smith", "1960", sex: PersonSex.SexFemale), spouse = Add("Tom", "Gray", "1958");
            // The father becomes the child of the grandparents' couple. The last couple, with the
            // spouse first, has no child.
            father.CreateChildRelationship(Marry(gf, gm));
            child.CreateChildRelationship(Marry(father, mother));
            Marry(spouse, child);
            return new[] { gf, gm, father, mother, child, spouse };
        }

        #region Jobs

        [Fact]
        public void CreatePeopleWithNamesSexAndVitalFacts()
        {
            IDbPerson john = Add("John", "Smith", "1 Jan 1900", "Boston");
            AddFact(john, FactTypeData.Death, "5 May 1970", "Salem");
            AddFact(john, 46, text: "Jack");
            IDbPerson ann = Add("Ann", "Smith", "1920", sex: PersonSex.SexFemale);
            Reopen();

            IDbPerson person = Get(john);
            Assert.Equal(("John", "Smith", "0"), (person.GivenName, person.FamilyName, person.Sex));
            // The person keeps the birth year and both places as summary fields.
            Assert.Equal((1900, "Boston", "Salem"), (person.BirthDateYear, person.BirthPlace, person.DeathPlace));
            // Encode and Decode round-trip the name, and FindPerson finds John by it.
            Assert.Equal(john.ID, Db.DbPersonManager.FindPerson(PersonName.Decode(PersonName.Encode("John", "Smith", null))));
            // Both Smiths count under one surname key.
            Assert.Equal(new Dictionary<string, int> { { "Smith", 2 } }, Db.DbPersonManager.GetSurnames());
            Assert.Equal(new List<int> { 1900, 1920 }, Db.DbPersonManager.GetAllSortedBirthDateYears());
            // Fact type 46 holds an also-known-as name.
            Assert.Equal((true, false), (Db.DbFactManager.PersonHasAKA(john.ID), Db.DbFactManager.PersonHasAKA(ann.ID)));
            // A search matches the full name and leaves out every excluded person.
            Assert.Equal((ann.ID, ann.ID), (Db.DbPersonManager.Search("ANN", 0, 10, new PersonID[0]).Single().ID,
                Db.DbPersonManager.Search("smi", 0, 10, new PersonID[] { john.ID, 99 }).Single().ID));
        }

        [Fact]
        public void CustomFactTypesAndFactDescriptions()
        {
            IDbPerson ann = Add("Ann", "Lee");
            IDbFactType graduation = Db.DbFactTypeManager.CreateFactTypeWithName("Graduation");
            // Ann's graduation fact has a date and the text, while Bob's has only the text, so the
            // text occurs in two facts.
            AddFact(ann, graduation.ID, "1990", text: "Harvard");
            AddFact(Add("Bob", "Lee"), graduation.ID, text: "Harvard");
            Reopen();

            Assert.True(graduation.ID > 999);
            Assert.Equal("Graduation", Db.DbFactTypeManager.Get(graduation.ID).Name);
            // Harvard is counted once per fact: once for Ann and once for Bob.
            Assert.Equal(2, Db.DbFactManager.GetFactDescriptions(new[] { FactTypeData.Name, FactTypeData.Sex })["Harvard"]);
            Assert.Equal(graduation.ID, Get(ann).GetFactPreferred(graduation.ID).FactTypeId);
        }

        [Fact]
        public void MarryTwoPeopleAndOrderSpouses()
        {
            IDbPerson john = Add("John", "Smith"), mary = Add("Mary", "Jones", sex: PersonSex.SexFemale), kate = Add("Kate", "Hill", sex: PersonSex.SexFemale);
            IDbRelationship first = Marry(john, mary), second = Db.DbRelationshipManager.CreateRelationship(john, kate);
            // Order1 sets the order of John's couples: second, at 1, comes before first, at 2, in
            // GetPeopleRelationships.
            first.Order1 = 2;
            first.Save();
            second.Order1 = 1;
            second.Save();
            // 500 is the fact ID passed in; it is read back below along with the preferred flag.
            first.CreateFactPreferred(500, FactTypeData.Marriage, true);
            Reopen();

            // Mary's only couple is her preferred relationship.
            Assert.Equal(first.ID, Db.DbPersonManager.Get(mary.ID).PreferredRelationship.ID);
            Assert.NotNull(Db.DbRelationshipManager.GetPeopleRelationship(john.ID, mary.ID));
            // The lookup is ordered: John is Person1, so the reversed pair finds nothing.
            Assert.Null(Db.DbRelationshipManager.GetPeopleRelationship(mary.ID, john.ID));
            Assert.Equal(new[] { second.ID, first.ID }, Db.DbRelationshipManager.GetPeopleRelationships(new[] { john.ID })[john.ID].Select(r => r.ID));
            Assert.Equal((500, true), Db.DbRelationshipManager.Get(first.ID).Facts.Select(f => (f.ID, f.IsPreferred)).Single());
        }

        [Fact]
        public async Task AddChildrenWithNaturesAndPreferredParents()
        {
            IDbPerson father = Add("John", "Smith"), mother = Add("Mary", "Jones", sex: PersonSex.SexFemale), adoptive = Add("Kate", "Hill", sex: PersonSex.SexFemale);
            IDbPerson child = Add("Ann", "Smith", sex: PersonSex.SexFemale);
            // The last argument is the link's nature: 0 on the birth link and 2 on the adopted
            // one, which GetRelationshipsByNature(2, ...) finds below.
            IDbChildRelationship birth = Db.DbChildRelationshipManager.CreateChildRelationship(child, Marry(father, mother), false, 0, 0, 0);
            IDbChildRelationship adopted = Db.DbChildRelationshipManager.CreateChildRelationship(child, Db.DbRelationshipManager.CreateRelationship(father, adoptive), false, 0, 0, 2);
            var children = (IExtendedDbChildRelationshipManager)Db.DbChildRelationshipManager;
            children.SetPreferredChildRelationshipIfAbsent(child, adopted);
            // The explicit set comes last and wins: the stored preferred link is the birth one.
            Db.DbChildRelationshipManager.SetPreferredChildRelationship(child, birth);
            Reopen();

            Assert.Equal(birth.ID, Db.DbChildRelationshipManager.GetPreferredChildRelationship(Get(child)).ID);
            ICustomChildRelationshipSortedList adoptedChildren = await ((IExtendedDbChildRelationshipManager)Db.DbChildRelationshipManager).GetRelationshipsByNature(2, true);
            Assert.Equal(1, adoptedChildren.Count);
            // ParentId is the adoptive mother, not the father, who is in both couples.
            Assert.Equal(adoptive.ID, adoptedChildren[0].ParentId);
        }

        [Fact]
        public void PlacesAreCreatedOncePerNameAndRenamesReachThePeople()
        {
            IDbPerson john = Add("John", "Smith", "1900", "Paris");
            AddFact(john, FactTypeData.Death, "1970", "Paris");
            // The trailing space does not make a new place. The count below is Paris plus the
            // empty-named place.
            Add("Ann", "Smith", "1920", "Paris ");
            IDbPlace paris = Db.DbPlaceManager.GetPlace("Paris");
            paris.Name = "Paris, France";
            paris.Save();
            // Creating an empty-named place twice returns the same place.
            Assert.Equal(Db.DbPlaceManager.CreatePlace("").ID, Db.DbPlaceManager.CreatePlace("").ID);
            Reopen();

            Assert.Equal(2, Db.DbPlaceManager.PlaceCount);
            // There are three references: John's birth and death, and Ann's birth.
            Assert.Equal(3, Db.DbPlaceManager.PlaceReferenceCount(Db.DbPlaceManager.Get(paris.ID)));
            // Renaming the place updates the place names shown on the person.
            Assert.Equal(("Paris, France", "Paris, France"), (Get(john).BirthPlace, Get(john).DeathPlace));
            Assert.Equal(new[] { paris.ID }, Db.DbPlaceManager.GetPlacesAssociatedWithPerson(john.ID));
        }

        [Fact]
        public async Task FindDuplicatesAndQuickDuplicates()
        {
            IDbPerson a = Add("Ann", "Lee", "1900"), b = Add("Ann", "Lee", "1900");
            // Same name but a later birth year, so this person is not a duplicate.
            Add("Ann", "Lee", "1950");
            Reopen();

            Assert.Equal(b.ID, Db.DbPersonManager.FindDuplicatePerson(Get(a)).ID);
            var pairs = new List<(long, long)>();
            // Every pair found goes to the callback, which returns true. Only (a, b) is reported.
            await Db.DbPersonManager.QuickFindDuplicates(new QuickSearchParameters(), (x, y) => { pairs.Add((x, y)); return true; });
            Assert.Equal(new[] { ((long)a.ID, (long)b.ID) }, pairs);
        }

        [Fact]
        public void AncestorsDescendantsAndFourColours()
        {
            IDbPerson[] f = Family();
            Reopen();

            // Ann's ancestors are herself, her parents and her grandparents; her spouse is not
            // among them.
            IDbPersonManager people = Db.DbPersonManager;
            // The lists hold the root, as the four-colour group's first quarter does.
            Assert.Equal(new[] { f[0].ID, f[1].ID, f[2].ID, f[3].ID, f[4].ID }, people.GetAncestorsByRootPersonId(f[4].ID).OrderBy(i => i));
            // George's descendants are himself, his son and his granddaughter; the wives who
            // married in are not.
            Assert.Equal(new[] { f[0].ID, f[2].ID, f[4].ID }, people.GetDescendantsByRootPersonId(f[0].ID).OrderBy(i => i));
            // GetFourColorsFFAscendants gives Ann and then George, without John;
            // GetFourColorsFMAscendants gives Grace alone.
            Assert.Equal(new[] { f[4].ID, f[0].ID }, people.GetFourColorsFFAscendants(f[4].ID, false));
            Assert.Equal(new[] { f[1].ID }, people.GetFourColorsFMAscendants(f[4].ID, false));
        }

        [Fact]
        public async Task FamilyCircleGrowsWithTheLevel()
        {
            IDbPerson[] f = Family();
            Reopen();

            // Level 1 around Ann holds her parents and her spouse, sorted by name.
            IDbFamilyCirclePeople circle = await Db.DbPersonManager.GetFamilyCirclePeople(f[4].ID, 1, FamilyCircleSortOrder.Name);
            Assert.Equal(new[] { "John Smith", "Mary Jones", "Tom Gray" }, Enumerable.Range(0, circle.Count).Select(i => circle[i].name));
            // John was born in 1930 and has no death fact, so his age is the current year minus
            // 1930.
            Assert.Equal(DateTime.UtcNow.Year - 1930, circle[0].age);
            await circle.SetFamilyCircleLevel(circle.MaxFamilyCircleLevel);
            // Level 2 adds the grandparents. That makes five people, everyone but Ann, and 2 is
            // the deepest level.
            Assert.Equal((2, 5), (circle.MaxFamilyCircleLevel, circle.Count));
            // The New order is the order in which the people were added.
            circle = await Db.DbPersonManager.GetFamilyCirclePeople(f[2].ID, 1, FamilyCircleSortOrder.New);
            // Around John, level 1 holds his parents, his wife and his daughter.
            Assert.Equal(new[] { "George Smith", "Grace Brown", "Mary Jones", "Ann Smith" }, Enumerable.Range(0, circle.Count).Select(i => circle[i].name));
        }

        [Fact]
        public async Task SortedPeopleListAlternateNames()
        {
            IDbPerson john = Add("John", "Smith");
            Add("Bob", "Young");
            // A second, non-preferred Name fact supplies the alternate name.
            AddFact(john, FactTypeData.Name, text: PersonName.Encode("Jack", "Adams", null), preferred: false);
            Reopen();

            Assert.Equal(new[] { john.ID }, Db.DbFactManager.PeopleWithAKA);
            IPersonWithAKAEntitiesSortedList sorted = await Db.DbPersonManager.GetSortedPeopleWithAKAEntities(
                new[] { Tuple.Create(PersonSortOrder.FamilyName, true, (PersonFormatInfo)null) });
            // There are three rows: John, Bob and John's alternate-name row.
            Assert.Equal(3, sorted.Count);
            // Sorted by family name ascending, the Adams row comes first. It is marked as an
            // alternate-name row but carries John's ID.
            Assert.Equal((true, john.ID), (sorted.IsAKARecord(0), sorted[0].ID));
            // The call with false gives index 1, John's Smith row between Adams and Young.
            Assert.Equal(1, sorted.GetIndexByPersonId(john.ID, false));
        }

        [Fact]
        public void LivingAndAdultChecks()
        {
            int year = DateTime.UtcNow.Year;
            IDbPerson adult = Add("Ann", "Lee", (year - 30).ToString()), child = Add("Tim", "Lee", (year - 5).ToString());
            IDbPerson dead = Add("Bob", "Lee", (year - 40).ToString());
            // The death fact makes Bob not living.
            AddFact(dead, FactTypeData.Death, (year - 2).ToString());
            IDbPerson mailed = Add("Eve", "Lee", (year - 10).ToString());
            // Fact type 50 holds Eve's email text, which GetPersonsEmailFacts returns below.
            AddFact(mailed, 50, text: "eve@example.org");
            Reopen();

            var people = (IExtendedDbPersonManager)Db.DbPersonManager;
            // Living means everyone without a death fact, so Bob drops out.
            Assert.Equal(new[] { adult.ID, child.ID, mailed.ID }, people.GetLivingIDs());
            // Only Ann is a living adult; Tim at 5 and Eve at 10 are not.
            Assert.Equal(new long[] { adult.ID }, people.GetIsLivingAdultPersonIds());
            // Eve joins Ann here because of her email fact, though she is not an adult.
            Assert.Equal(new[] { adult.ID, mailed.ID }, people.GetAdultLivingOrHasEmailIDs());
            Assert.Equal(new[] { "eve@example.org" }, Db.DbPersonManager.GetPersonsEmailFacts()[mailed.ID]);
        }

        [Fact]
        public void SimplePersonFilterMatchesUntilReset()
        {
            IDbPerson john = Add("John", "Smith"), mary = Add("Mary", "Jones");
            var smith = new PersonFilterParameters { FactType = FactTypeData.Name, FilterPart = FilterPart.Value, FilterExpression = FilterCriteria.Contains, MatchString = "Smith" };
            Assert.True(Db.PersonFilterMatch(john, smith));
            Assert.False(Db.PersonFilterMatch(mary, smith));

            IDbFact name = mary.GetFactPreferred(FactTypeData.Name);
            name.Text = PersonName.Encode("Mary", "Smithson", null);
            name.Save();
            // Smithson contains Smith, yet the old result holds until ResetFilter.
            Assert.False(Db.PersonFilterMatch(mary, smith));
            Db.ResetFilter();
            Assert.True(Db.PersonFilterMatch(mary, smith));
        }

        [Fact]
        public void StickyNoteFilterRunsOnAFreshlyOpenedTree()
        {
            IDbPerson john = Add("John", "Smith");
            Db.DbStickyNoteManager.CreateStickyNote(john.ID, "John Smith", "n1", "check", "a@b.c", "a", "x", null, false, DateTime.UtcNow, DateTime.UtcNow);
            // The filter runs first on the Db returned by Reopen and finds John's note.
            Assert.True(Reopen().PersonFilterMatch(john, new PersonFilterParameters { FilterPart = FilterPart.StickyNotes }));
        }

        [Fact]
        public void NoteFilterAfterAFactFilterIgnoresTheOldCoupleMatches()
        {
            IDbPerson john = Add("John", "Smith"), mary = Add("Mary", "Jones");
            IDbRelationship couple = Marry(john, mary);
            IDbFact marriage = couple.CreateFact(0, FactTypeData.Marriage);
            marriage.Place = Db.DbPlaceManager.CreatePlace("Paris");
            marriage.Save();
            couple.SetFactPreferred(marriage);
            // FactType -1 with the place part: John matches through the couple's marriage place,
            // since he has no fact of his own there.
            var paris = new PersonFilterParameters { FactType = -1, FilterPart = FilterPart.Place, FilterExpression = FilterCriteria.Contains, MatchString = "Paris" };
            Assert.True(Db.PersonFilterMatch(john, paris));

            var note = new PersonFilterParameters { FactType = -1, FilterPart = FilterPart.Note, FilterExpression = FilterCriteria.Contains, MatchString = "Paris" };
            // The note filter runs next with the same text and must not reuse the place filter's
            // couple matches. John has no note.
            Assert.False(Db.PersonFilterMatch(john, note));
        }

        [Fact]
        public void PrivatizedFileHidesLivingPeople()
        {
            IDbPerson living = Add("Ann", "Lee", "1990", "Boston");
            IDbPerson dead = Add("Bob", "Lee", "1900", "Boston");
            AddFact(dead, FactTypeData.Death, "1970");
            // The setting is stored, and privacy is applied after Reopen by
            // InitializePrivitization.
            Db.DbSettingsManager.SetValue("FilePrivitized", bool.TrueString);
            Reopen();
            Db.InitializePrivitization();

            // Ann, born 1990 with no death fact, keeps only her Name and Sex facts and loses the
            // birth date.
            Assert.Null(Get(living).BirthDate);
            Assert.Equal(new[] { FactTypeData.Name, FactTypeData.Sex }, Get(living).Facts.Select(x => x.FactTypeId).OrderBy(t => t));
            // Bob has a death fact, so his details stay visible.
            Assert.Equal("Boston", Get(dead).BirthPlace);
        }

        [Fact]
        public void ExternalIds()
        {
            IDbPerson ann = Add("Ann", "Lee");
            Db.DbPersonExternalManager.SetExternalId(3, ann.ID, "KW12-345");
            Reopen();

            Assert.Equal("KW12-345", Db.DbPersonExternalManager.GetExternalId(3, ann.ID));
            // Only the type that was written holds the ID; another type number gives null.
            Assert.Null(Db.DbPersonExternalManager.GetExternalId(4, ann.ID));
            // FindPersonExternal gives the record, and that record leads back to Ann.
            Assert.Equal(ann.ID, Db.DbPersonManager.GetPersonByPersonExternalId(Db.DbPersonExternalManager.FindPersonExternal(3, ann.ID)));
        }

        [Fact]
        public void PersonGroupsAreCreatedDeletedAndRestored()
        {
            IDbPerson[] f = Family();
            IDbPersonGroupManager groups = Db.DbPersonGroupManager;
            long custom = groups.CreateGroup(new List<long> { f[0].ID, f[1].ID }, Color.Red, "Old ones");
            // A four-colour group: four people lists with their colours, then the root, Ann.
            long quarters = groups.CreateGroup(new List<long> { f[0].ID }, Color.Blue, new List<long> { f[1].ID }, Color.Green, new List<long>(), Color.Yellow, new List<long>(), Color.Pink, f[4].ID);
            Reopen();

            groups = Db.DbPersonGroupManager;
            Assert.Equal(new[] { custom, quarters }, groups.GetAllGroups().Select(g => g.GroupID));
            // Grace is in both groups: red from the custom one and green from her quarter.
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Green.ToArgb() }, groups.GetColorsForPerson(f[1].ID).Select(c => c.ToArgb()));
            // George, who is in a quarter, leads back to the group's root, Ann.
            Assert.Equal(new long[] { f[4].ID }, groups.RootPersonsInFourColorGroup(f[0].ID));
            // Delete and restore share the key, so the restore brings back what this delete
            // removed.
            groups.DeleteAllGroups("undo-1");
            Assert.Empty(groups.GetAllGroups());
            groups.RestoreAllGroups("undo-1");
            Assert.Equal(new long[] { f[0].ID, f[1].ID }, groups.GetPersonsForGroup(quarters));
        }

        [Fact]
        public void DeletingAPersonRemovesTheirFactsAndUnlinksTheirFamily()
        {
            IDbPerson[] f = Family();
            IDbPerson father = f[2];
            Assert.True(father.Remove());
            Reopen();

            Assert.Null(Db.DbPersonManager.Get(father.ID));
            Assert.Equal(f.Where(p => p != father).Select(p => p.ID), Db.DbPersonManager.GetAll().Select(p => p.ID).OrderBy(i => i));
            // None of John's person facts remain.
            Assert.DoesNotContain(Db.DbFactManager.GetAll(), x => x.TableId == (int)NextDbUtil.TableID.Person && x.LinkId == father.ID);
            // Six people had one name fact each, and five remain.
            Assert.Equal(5, Db.DbFactManager.GetAllFactsOfType(FactTypeData.Name).Count);
            // His couple goes with him (his parents' and his daughter's stay), and with it his daughter's child link.
            Assert.Equal(2, Db.DbRelationshipManager.GetAll().Count);
            // Ann is left with no child links at all.
            Assert.Empty(Db.DbChildRelationshipManager.GetChildRelationships(Get(f[4])));
            // Neither the ancestor walk nor the descendant walk passes through him any more.
            Assert.DoesNotContain(father.ID, Db.DbPersonManager.GetAncestorsByRootPersonId(f[4].ID));
            Assert.DoesNotContain(father.ID, Db.DbPersonManager.GetDescendantsByRootPersonId(f[0].ID));
        }

        #endregion

        #region Rules

        [Fact]
        public void MakingAnotherFactPreferredMovesThePersonsSummaryToIt()
        {
            IDbPerson ann = Add("Ann", "Lee", "1900", "Boston");
            IDbFact first = ann.GetFactPreferred(FactTypeData.Birth);
            // The added birth becomes the preferred one, and the summary fields follow it.
            IDbFact second = AddFact(ann, FactTypeData.Birth, "1901", "Salem");
            Reopen();

            // Year and place now come from the 1901 fact in Salem.
            Assert.Equal((1901, "Salem"), (Get(ann).BirthDateYear, Get(ann).BirthPlace));
            Assert.False(Db.DbFactManager.Get(first.ID).IsPreferred);
            Assert.True(Db.DbFactManager.Get(second.ID).IsPreferred);
            // With both flags true, the year list also holds 1900 from the first fact.
            Assert.Equal(new List<int> { 1900, 1901 }, Db.DbPersonManager.GetAllSortedBirthDateYears(true, true));
        }

        [Fact]
        public void PlaceReferencesCountFactsOfPeopleAndCouples()
        {
            IDbPerson john = Add("John", "Smith", "1900", "Boston"), mary = Add("Mary", "Jones", "1902", "Boston");
            IDbFact wedding = Marry(john, mary).CreateFact(0, FactTypeData.Marriage);
            wedding.Place = Db.DbPlaceManager.CreatePlace("Boston");
            wedding.Save();
            IDbPlace boston = Db.DbPlaceManager.GetPlace("Boston");
            // There are three references: two births and the wedding, whose place is the same
            // Boston.
            Assert.Equal(3, Db.DbPlaceManager.PlaceReferenceCount(boston));

            john.GetFactPreferred(FactTypeData.Birth).Remove();
            // Removing John's birth fact lowers the count to 2.
            Assert.Equal(2, Db.DbPlaceManager.PlaceReferenceCount(boston));
            // The wedding is a couple fact, listed once for each partner.
            Assert.Equal(new[] { (john.ID, wedding.ID), (mary.ID, wedding.ID) },
                Db.DbFactManager.GetPersonsFactsForPlace(new long[] { boston.ID }).Where(t => t.Item2.ID == wedding.ID).Select(t => (t.Item1.ID, t.Item2.ID)).OrderBy(t => t.Item1));
        }

        /// <summary>
        /// Rows: born 119 years ago is living and 121 is not; married 101 years ago is not living
        /// even at 50, while 99 years ago still is. So the limits lie between 119 and 121 years
        /// since birth and between 99 and 101 years since the preferred marriage.
        /// </summary>
        [Theory]
        [InlineData(119, null, true)]
        [InlineData(121, null, false)]
        [InlineData(50, 101, false)]
        [InlineData(50, 99, true)]
        public void LivingCheckBoundaries(int yearsSinceBirth, int? yearsSinceMarriage, bool living)
        {
            int year = DateTime.UtcNow.Year;
            IDbPerson person = Add("Ann", "Lee", (year - yearsSinceBirth).ToString());
            if (yearsSinceMarriage.HasValue)
            {
                IDbFact married = Marry(Add("Bob", "Lee"), person).CreateFact(0, FactTypeData.Marriage);
                // The year alone is parsed into a date and then encoded, as the fact stores dates.
                married.Date = ((Date)new DateAuthority().ParseDate((year - yearsSinceMarriage.Value).ToString())).EncodeDate();
                married.Save();
                Db.DbFactManager.SetFactPreferred(married);
                person = Get(person);
                // The marriage is attached as the person's preferred relationship and fact before
                // the check.
                person.SetPreferredRelationship(Db.DbRelationshipManager.Get(married.LinkId), married);
                person.Save();
            }
            Reopen();

            // IsLiving on the person and the living-ID list must agree in every row.
            Assert.Equal(living, Get(person).IsLiving(false));
            Assert.Equal(living, ((IExtendedDbPersonManager)Db.DbPersonManager).GetLivingIDs().Contains(person.ID));
        }

        #endregion
    }
}
