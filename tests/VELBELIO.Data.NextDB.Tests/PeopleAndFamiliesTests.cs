using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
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
    public class PeopleAndFamiliesTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "people-" + Guid.NewGuid().ToString("N") + ".db");
        private IVelbelioDatabaseNext _db;

        public PeopleAndFamiliesTests()
        {
            _db = Open();
        }

        public void Dispose()
        {
            _db.Close();
            File.Delete(_file);
        }

        private IVelbelioDatabaseNext Open()
        {
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(_file);
            return factory.CreateDataProvider(factory.CreateStorageProvider(_file), true);
        }

        private void Reopen()
        {
            _db.Close();
            _db = Open();
        }

        private IDbPerson Add(string given, string surname, string birth = null, string place = null, PersonSex sex = PersonSex.SexMale)
        {
            IDbPerson person = _db.DbPersonManager.CreatePerson(0, Guid.Empty);
            Fact(person, FactTypeData.Name, text: PersonName.Encode(given, surname, null));
            Fact(person, FactTypeData.Sex, text: ((int)sex).ToString());
            if (birth != null || place != null)
            {
                Fact(person, FactTypeData.Birth, birth, place);
            }
            return person;
        }

        private IDbFact Fact(IDbPerson person, int type, string date = null, string place = null, string text = null, bool preferred = true)
        {
            IDbFact fact = person.CreateFact(0, type);
            fact.Text = text;
            fact.Date = date == null ? null : ((Date)new DateAuthority().ParseDate(date)).EncodeDate();
            fact.Place = place == null ? null : _db.DbPlaceManager.CreatePlace(place);
            fact.Save();
            if (preferred)
            {
                person.SetFactPreferred(fact);
            }
            return fact;
        }

        private IDbRelationship Marry(IDbPerson husband, IDbPerson wife)
        {
            IDbRelationship couple = _db.DbRelationshipManager.CreateRelationship(husband, wife);
            husband.SetPreferredRelationship(couple, null);
            husband.Save();
            wife.SetPreferredRelationship(couple, null);
            wife.Save();
            return couple;
        }

        private IDbPerson Get(IDbPerson person) => _db.DbPersonManager.Get(person.ID);

        /// <summary>Grandparents, parents, a child and the child's spouse: {gf, gm, father, mother, child, spouse}.</summary>
        private IDbPerson[] Family()
        {
            IDbPerson gf = Add("George", "Smith", "1900"), gm = Add("Grace", "Brown", "1902", sex: PersonSex.SexFemale);
            IDbPerson father = Add("John", "Smith", "1930"), mother = Add("Mary", "Jones", "1932", sex: PersonSex.SexFemale);
            IDbPerson child = Add("Ann", "Smith", "1960", sex: PersonSex.SexFemale), spouse = Add("Tom", "Gray", "1958");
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
            Fact(john, FactTypeData.Death, "5 May 1970", "Salem");
            Add("Ann", "Smith", "1920", sex: PersonSex.SexFemale);
            Reopen();

            IDbPerson person = Get(john);
            Assert.Equal(("John", "Smith", "0"), (person.GivenName, person.FamilyName, person.Sex));
            Assert.Equal((1900, "Boston", "Salem"), (person.BirthDateYear, person.BirthPlace, person.DeathPlace));
            Assert.Equal(john.ID, _db.DbPersonManager.FindPerson(PersonName.Decode(PersonName.Encode("John", "Smith", null))));
            Assert.Equal(new Dictionary<string, int> { { "Smith", 2 } }, _db.DbPersonManager.GetSurnames());
            Assert.Equal(new List<int> { 1900, 1920 }, _db.DbPersonManager.GetAllSortedBirthDateYears());
        }

        [Fact]
        public void CustomFactTypesAndFactDescriptions()
        {
            IDbPerson ann = Add("Ann", "Lee");
            IDbFactType graduation = _db.DbFactTypeManager.CreateFactTypeWithName("Graduation");
            Fact(ann, graduation.ID, "1990", text: "Harvard");
            Fact(Add("Bob", "Lee"), graduation.ID, text: "Harvard");
            Reopen();

            Assert.True(graduation.ID > 999);
            Assert.Equal("Graduation", _db.DbFactTypeManager.Get(graduation.ID).Name);
            Assert.Equal(2, _db.DbFactManager.GetFactDescriptions(new[] { FactTypeData.Name, FactTypeData.Sex })["Harvard"]);
            Assert.Equal(graduation.ID, Get(ann).GetFactPreferred(graduation.ID).FactTypeId);
        }

        [Fact]
        public void MarryTwoPeopleAndOrderSpouses()
        {
            IDbPerson john = Add("John", "Smith"), mary = Add("Mary", "Jones", sex: PersonSex.SexFemale), kate = Add("Kate", "Hill", sex: PersonSex.SexFemale);
            IDbRelationship first = Marry(john, mary), second = _db.DbRelationshipManager.CreateRelationship(john, kate);
            first.Order1 = 2;
            first.Save();
            second.Order1 = 1;
            second.Save();
            Reopen();

            Assert.Equal(first.ID, _db.DbPersonManager.Get(mary.ID).PreferredRelationship.ID);
            Assert.NotNull(_db.DbRelationshipManager.GetPeopleRelationship(john.ID, mary.ID));
            Assert.Null(_db.DbRelationshipManager.GetPeopleRelationship(mary.ID, john.ID));
            Assert.Equal(new[] { second.ID, first.ID }, _db.DbRelationshipManager.GetPeopleRelationships(new[] { john.ID })[john.ID].Select(r => r.ID));
        }

        [Fact]
        public async Task AddChildrenWithNaturesAndPreferredParents()
        {
            IDbPerson father = Add("John", "Smith"), mother = Add("Mary", "Jones", sex: PersonSex.SexFemale), adoptive = Add("Kate", "Hill", sex: PersonSex.SexFemale);
            IDbPerson child = Add("Ann", "Smith", sex: PersonSex.SexFemale);
            IDbChildRelationship birth = _db.DbChildRelationshipManager.CreateChildRelationship(child, Marry(father, mother), false, 0, 0, 0);
            IDbChildRelationship adopted = _db.DbChildRelationshipManager.CreateChildRelationship(child, _db.DbRelationshipManager.CreateRelationship(father, adoptive), false, 0, 0, 2);
            var children = (IExtendedDbChildRelationshipManager)_db.DbChildRelationshipManager;
            children.SetPreferredChildRelationshipIfAbsent(child, adopted);
            _db.DbChildRelationshipManager.SetPreferredChildRelationship(child, birth);
            Reopen();

            Assert.Equal(birth.ID, _db.DbChildRelationshipManager.GetPreferredChildRelationship(Get(child)).ID);
            ICustomChildRelationshipSortedList adoptedChildren = await ((IExtendedDbChildRelationshipManager)_db.DbChildRelationshipManager).GetRelationshipsByNature(2, true);
            Assert.Equal(1, adoptedChildren.Count);
            Assert.Equal(adoptive.ID, adoptedChildren[0].ParentId);
        }

        [Fact]
        public void PlacesAreCreatedOncePerNameAndRenamesReachThePeople()
        {
            IDbPerson john = Add("John", "Smith", "1900", "Paris");
            Add("Ann", "Smith", "1920", "Paris ");
            IDbPlace paris = _db.DbPlaceManager.GetPlace("Paris");
            paris.Name = "Paris, France";
            paris.Save();
            Reopen();

            Assert.Equal(1, _db.DbPlaceManager.PlaceCount);
            Assert.Equal(2, _db.DbPlaceManager.PlaceReferenceCount(_db.DbPlaceManager.Get(paris.ID)));
            Assert.Equal("Paris, France", Get(john).BirthPlace);
            Assert.Equal(new[] { paris.ID }, _db.DbPlaceManager.GetPlacesAssociatedWithPerson(john.ID));
        }

        [Fact]
        public async Task FindDuplicatesAndQuickDuplicates()
        {
            IDbPerson a = Add("Ann", "Lee", "1900"), b = Add("Ann", "Lee", "1900");
            Add("Ann", "Lee", "1950");
            Reopen();

            Assert.Equal(b.ID, _db.DbPersonManager.FindDuplicatePerson(Get(a)).ID);
            var pairs = new List<(long, long)>();
            await _db.DbPersonManager.QuickFindDuplicates(new QuickSearchParameters(), (x, y) => { pairs.Add((x, y)); return true; });
            Assert.Equal(new[] { ((long)a.ID, (long)b.ID) }, pairs);
        }

        [Fact]
        public void AncestorsDescendantsAndFourColours()
        {
            IDbPerson[] f = Family();
            Reopen();

            IDbPersonManager people = _db.DbPersonManager;
            Assert.Equal(new[] { f[0].ID, f[1].ID, f[2].ID, f[3].ID }, people.GetAncestorsByRootPersonId(f[4].ID).OrderBy(i => i));
            Assert.Equal(new[] { f[2].ID, f[4].ID }, people.GetDescendantsByRootPersonId(f[0].ID).OrderBy(i => i));
            Assert.Equal(new[] { f[0].ID }, people.GetFourColorsFFAscendants(f[4].ID, false));
            Assert.Equal(new[] { f[1].ID }, people.GetFourColorsFMAscendants(f[4].ID, false));
        }

        [Fact]
        public async Task FamilyCircleGrowsWithTheLevel()
        {
            IDbPerson[] f = Family();
            Reopen();

            IDbFamilyCirclePeople circle = await _db.DbPersonManager.GetFamilyCirclePeople(f[4].ID, 1, FamilyCircleSortOrder.Name);
            Assert.Equal(new[] { "John Smith", "Mary Jones", "Tom Gray" }, Enumerable.Range(0, circle.Count).Select(i => circle[i].name));
            Assert.Equal(DateTime.UtcNow.Year - 1930, circle[0].age);
            await circle.SetFamilyCircleLevel(circle.MaxFamilyCircleLevel);
            Assert.Equal((2, 5), (circle.MaxFamilyCircleLevel, circle.Count));
        }

        [Fact]
        public async Task SortedPeopleListAlternateNames()
        {
            IDbPerson john = Add("John", "Smith");
            Add("Bob", "Young");
            Fact(john, FactTypeData.Name, text: PersonName.Encode("Jack", "Adams", null), preferred: false);
            Reopen();

            Assert.Equal(new[] { john.ID }, _db.DbFactManager.PeopleWithAKA);
            IPersonWithAKAEntitiesSortedList sorted = await _db.DbPersonManager.GetSortedPeopleWithAKAEntities(
                new[] { Tuple.Create(PersonSortOrder.FamilyName, true, (PersonFormatInfo)null) });
            Assert.Equal(3, sorted.Count);
            Assert.Equal((true, john.ID), (sorted.IsAKARecord(0), sorted[0].ID));
            Assert.Equal(1, sorted.GetIndexByPersonId(john.ID, false));
        }

        [Fact]
        public void LivingAndAdultChecks()
        {
            int year = DateTime.UtcNow.Year;
            IDbPerson adult = Add("Ann", "Lee", (year - 30).ToString()), child = Add("Tim", "Lee", (year - 5).ToString());
            IDbPerson dead = Add("Bob", "Lee", (year - 40).ToString());
            Fact(dead, FactTypeData.Death, (year - 2).ToString());
            IDbPerson mailed = Add("Eve", "Lee", (year - 10).ToString());
            Fact(mailed, 50, text: "eve@example.org");
            Reopen();

            var people = (IExtendedDbPersonManager)_db.DbPersonManager;
            Assert.Equal(new[] { adult.ID, child.ID, mailed.ID }, people.GetLivingIDs());
            Assert.Equal(new long[] { adult.ID }, people.GetIsLivingAdultPersonIds());
            Assert.Equal(new[] { adult.ID, mailed.ID }, people.GetAdultLivingOrHasEmailIDs());
            Assert.Equal(new[] { "eve@example.org" }, _db.DbPersonManager.GetPersonsEmailFacts()[mailed.ID]);
        }

        [Fact]
        public void SimplePersonFilterMatchesUntilReset()
        {
            IDbPerson john = Add("John", "Smith"), mary = Add("Mary", "Jones");
            var smith = new PersonFilterParameters { FactType = FactTypeData.Name, FilterPart = FilterPart.Value, FilterExpression = FilterCriteria.Contains, MatchString = "Smith" };
            Assert.True(_db.PersonFilterMatch(john, smith));
            Assert.False(_db.PersonFilterMatch(mary, smith));

            IDbFact name = mary.GetFactPreferred(FactTypeData.Name);
            name.Text = PersonName.Encode("Mary", "Smithson", null);
            name.Save();
            Assert.False(_db.PersonFilterMatch(mary, smith));
            _db.ResetFilter();
            Assert.True(_db.PersonFilterMatch(mary, smith));
        }

        [Fact]
        public void PrivatizedFileHidesLivingPeople()
        {
            IDbPerson living = Add("Ann", "Lee", "1990", "Boston");
            IDbPerson dead = Add("Bob", "Lee", "1900", "Boston");
            Fact(dead, FactTypeData.Death, "1970");
            _db.DbSettingsManager.SetValue("FilePrivitized", bool.TrueString);
            Reopen();
            _db.InitializePrivitization();

            Assert.Null(Get(living).BirthDate);
            Assert.Equal(new[] { FactTypeData.Name, FactTypeData.Sex }, Get(living).Facts.Select(x => x.FactTypeId).OrderBy(t => t));
            Assert.Equal("Boston", Get(dead).BirthPlace);
        }

        [Fact]
        public void ExternalIds()
        {
            IDbPerson ann = Add("Ann", "Lee");
            _db.DbPersonExternalManager.SetExternalId(3, ann.ID, "KW12-345");
            Reopen();

            Assert.Equal("KW12-345", _db.DbPersonExternalManager.GetExternalId(3, ann.ID));
            Assert.Null(_db.DbPersonExternalManager.GetExternalId(4, ann.ID));
            Assert.Equal(ann.ID, _db.DbPersonManager.GetPersonByPersonExternalId(_db.DbPersonExternalManager.FindPersonExternal(3, ann.ID)));
        }

        [Fact]
        public void PersonGroupsAreCreatedDeletedAndRestored()
        {
            IDbPerson[] f = Family();
            IDbPersonGroupManager groups = _db.DbPersonGroupManager;
            long custom = groups.CreateGroup(new List<long> { f[0].ID, f[1].ID }, Color.Red, "Old ones");
            long quarters = groups.CreateGroup(new List<long> { f[0].ID }, Color.Blue, new List<long> { f[1].ID }, Color.Green, new List<long>(), Color.Yellow, new List<long>(), Color.Pink, f[4].ID);
            Reopen();

            groups = _db.DbPersonGroupManager;
            Assert.Equal(new[] { custom, quarters }, groups.GetAllGroups().Select(g => g.GroupID));
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Green.ToArgb() }, groups.GetColorsForPerson(f[1].ID).Select(c => c.ToArgb()));
            Assert.Equal(new long[] { f[4].ID }, groups.RootPersonsInFourColorGroup(f[0].ID));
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

            Assert.Null(_db.DbPersonManager.Get(father.ID));
            Assert.DoesNotContain(_db.DbFactManager.GetAll(), x => x.TableId == (int)NextDbUtil.TableID.Person && x.LinkId == father.ID);
            Assert.DoesNotContain(father.ID, _db.DbPersonManager.GetAncestorsByRootPersonId(f[4].ID));
            Assert.DoesNotContain(father.ID, _db.DbPersonManager.GetDescendantsByRootPersonId(f[0].ID));
        }

        #endregion

        #region Rules

        [Fact]
        public void MakingAnotherFactPreferredMovesThePersonsSummaryToIt()
        {
            IDbPerson ann = Add("Ann", "Lee", "1900", "Boston");
            IDbFact first = ann.GetFactPreferred(FactTypeData.Birth);
            IDbFact second = Fact(ann, FactTypeData.Birth, "1901", "Salem");
            Reopen();

            Assert.Equal((1901, "Salem"), (Get(ann).BirthDateYear, Get(ann).BirthPlace));
            Assert.False(_db.DbFactManager.Get(first.ID).IsPreferred);
            Assert.True(_db.DbFactManager.Get(second.ID).IsPreferred);
            Assert.Equal(new List<int> { 1900, 1901 }, _db.DbPersonManager.GetAllSortedBirthDateYears(true, true));
        }

        [Fact]
        public void PlaceReferencesCountFactsOfPeopleAndCouples()
        {
            IDbPerson john = Add("John", "Smith", "1900", "Boston"), mary = Add("Mary", "Jones", "1902", "Boston");
            IDbFact wedding = Marry(john, mary).CreateFact(0, FactTypeData.Marriage);
            wedding.Place = _db.DbPlaceManager.CreatePlace("Boston");
            wedding.Save();
            IDbPlace boston = _db.DbPlaceManager.GetPlace("Boston");
            Assert.Equal(3, _db.DbPlaceManager.PlaceReferenceCount(boston));

            john.GetFactPreferred(FactTypeData.Birth).Remove();
            Assert.Equal(2, _db.DbPlaceManager.PlaceReferenceCount(boston));
            Assert.Equal(new[] { (john.ID, wedding.ID), (mary.ID, wedding.ID) },
                _db.DbFactManager.GetPersonsFactsForPlace(new long[] { boston.ID }).Where(t => t.Item2.ID == wedding.ID).Select(t => (t.Item1.ID, t.Item2.ID)).OrderBy(t => t.Item1));
        }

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
                married.Date = ((Date)new DateAuthority().ParseDate((year - yearsSinceMarriage.Value).ToString())).EncodeDate();
                married.Save();
                _db.DbFactManager.SetFactPreferred(married);
                person = Get(person);
                person.SetPreferredRelationship(_db.DbRelationshipManager.Get(married.LinkId), married);
                person.Save();
            }
            Reopen();

            Assert.Equal(living, Get(person).IsLiving(false));
            Assert.Equal(living, ((IExtendedDbPersonManager)_db.DbPersonManager).GetLivingIDs().Contains(person.ID));
        }

        #endregion
    }
}
