/*
 * Checks how PM3toVelbelioMerge turns person-model containers into people, couples, child links
 * and facts in the Db inherited from TestTree. Containers are built with Person, Rel and Family.
 * ImportContainer adds every person as new, while MergeContainer finds existing people by their
 * database ID written as the GID and acts on their UpdateState. The asserts read the result back
 * through the Db managers, and ChildLinks flattens the child links of every relationship so they
 * can be counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ancestry.Facts.Date;
using Ancestry.PersonModel;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Merge;
using VELBELIO.Services.FamilySearch;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The merge of a person-model container into a tree, through the library's start on a temporary file.</summary>
    public class MergeTests : TestTree
    {
        // The merge knows event types by number: 11 is a birth, 24 a death, 47 a marriage, 19 has no fact type.
        private const EventType BirthEvent = (EventType)11;

        private static FsPerson Person(string gid, string given, string surname, GenderType gender, int birthYear,
            params FamilyRelation[] family)
        {
            // Each person gets one name, one gender and one birth event that holds only a year.
            FsPerson person = new FsPerson { Gid = new GID(gid) };
            person.Names.Add(new Name { Given = given, Surname = surname });
            person.Genders.Add(new Gender { Value = gender });
            person.Events.Add(new Event { Type = BirthEvent, NormalizedDate = new NormalizedDate { Year = birthYear } });
            person.Family.AddRange(family);
            return person;
        }

        private static FamilyRelation Rel(FamilyRelationType type, string targetGid)
        {
            // No UpdateState is set. ImportContainer works without one, while merges that must add
            // a relation set it by hand, as in MergeChangesTheLinksOfAChildToItsParents.
            return new FamilyRelation { Type = type, TargetGid = new GID(targetGid) };
        }

        /// <summary>
        /// Father, mother and child. The couple comes from the partners' own relations (Adopted: the
        /// person is the first partner; Child: the target is), the child link from the child's
        /// Father and Mother relations.
        /// </summary>
        private static Container Family()
        {
            Container container = new Container();
            container.Persons.Add(Person("1", "John", "Smith", GenderType.Male, 1900, Rel(FamilyRelationType.Adopted, "2")));
            container.Persons.Add(Person("2", "Mary", "Jones", GenderType.Female, 1902, Rel(FamilyRelationType.Child, "1")));
            container.Persons.Add(Person("3", "Tom", "Smith", GenderType.Male, 1930,
                Rel(FamilyRelationType.Father, "1"), Rel(FamilyRelationType.Mother, "2")));
            // The tree's root person is the child, and the import makes it both home and current
            // person.
            container.Trees.Add(new Tree { Members = { new TreeMember { RootPersonGid = new GID("3") } } });
            return container;
        }

        private IList<IDbChildRelationship> ChildLinks()
        {
            // Child links hang off couple relationships, a one-parent couple included, so counting
            // them needs every relationship.
            return Db.DbRelationshipManager.GetAll().SelectMany(r => r.ChildRelationships).ToList();
        }

        [Fact]
        public void ImportContainerMakesTheFamily()
        {
            PM3toVelbelioMerge merge = new PM3toVelbelioMerge();
            int processed = 0;
            merge.PersonProcessed += (s, e) => processed++;
            merge.ImportContainer(Db, Family());

            Assert.Equal((3, 3, 3), (Db.DbPersonManager.PersonCount, merge.NewPersons.Count, processed));
            // NewPersons follows the container's order, so indexes 0, 1 and 2 are father, mother
            // and child.
            IDbPerson father = Db.DbPersonManager.Get((int)merge.NewPersons[0]);
            IDbPerson mother = Db.DbPersonManager.Get((int)merge.NewPersons[1]);
            IDbPerson child = Db.DbPersonManager.Get((int)merge.NewPersons[2]);
            IDbRelationship couple = Assert.Single(Db.DbRelationshipManager.GetAll());
            // The father's Adopted relation to the mother makes him Person1 and her Person2.
            Assert.Equal((father.ID, mother.ID), (couple.Person1ID, couple.Person2ID));
            Assert.Equal(child.ID, Assert.Single(ChildLinks()).PersonId);
            // The sex fact stores the gender as number text, here "1" for the female.
            Assert.Equal(("Mary Jones", "1"), (mother.FullName, mother.GetFactPreferred(FactTypeData.Sex).Text));
            // Birth dates are stored encoded, and DecodeDate turns them back so the year from
            // Person can be checked.
            Assert.Equal(1930, DateExtensions.DecodeDate(child.GetFactPreferred(FactTypeData.Birth).Date).Year);
            Assert.Equal((child.ID, child.ID), (Db.DbSettingsManager.HomePerson, Db.DbSettingsManager.CurrentPerson));

            // Merging the same container again: its people carry no update state, so the tree keeps what it has.
            new PM3toVelbelioMerge().MergeContainer(Db, Family());
            Assert.Equal((3, 1, 1), (Db.DbPersonManager.PersonCount, Db.DbRelationshipManager.GetAll().Count, ChildLinks().Count));

            // Import marks everything new again: the same container adds a second family.
            PM3toVelbelioMerge again = new PM3toVelbelioMerge();
            again.ImportContainer(Db, Family());
            Assert.Equal((6, 2, 2), (Db.DbPersonManager.PersonCount, Db.DbRelationshipManager.GetAll().Count, ChildLinks().Count));
            // The home person follows the root of the latest import.
            Assert.Equal((int)again.NewPersons[2], Db.DbSettingsManager.HomePerson);
        }

        /// <summary>
        /// Rows: with no UpdateState the tree is left alone (three people, no event, year 1930).
        /// Modified applies the event matched by the birth fact's ID, so the year becomes 1931 and
        /// one person is processed. Deleted removes the child together with the birth fact, so two
        /// people remain and the fact lookup gives null, asserted as year 0.
        /// </summary>
        [Theory]
        [InlineData(null, 3, 0, 1930)]
        [InlineData(UpdateStateEnum.Modified, 3, 1, 1931)]
        [InlineData(UpdateStateEnum.Deleted, 2, 1, 0)]
        public void MergeFindsExistingPeopleByTheirIdAsGid(UpdateStateEnum? state, int people, int processed, int birthYear)
        {
            PM3toVelbelioMerge import = new PM3toVelbelioMerge();
            import.ImportContainer(Db, Family());
            IDbPerson child = Db.DbPersonManager.Get((int)import.NewPersons[2]);
            IDbFact birth = child.GetFactPreferred(FactTypeData.Birth);
            Container update = new Container();
            // The GID is the child's database ID as text, which is how the merge finds the
            // existing person.
            FsPerson pmChild = new FsPerson { Gid = new GID(child.ID.ToString()), UpdateState = state };
            // The event's Id is the birth fact's ID, so the Modified event rewrites that stored
            // fact.
            pmChild.Events.Add(new Event
            {
                Id = birth.ID.ToString(), Type = BirthEvent, UpdateState = UpdateStateEnum.Modified,
                NormalizedDate = new NormalizedDate { Year = 1931 }
            });
            update.Persons.Add(pmChild);

            PM3toVelbelioMerge merge = new PM3toVelbelioMerge();
            int events = 0;
            merge.PersonProcessed += (s, e) => events++;
            merge.MergeContainer(Db, update);

            // NewPersons stays empty in all three rows: the merge adds nobody.
            Assert.Equal((people, processed, 0), (Db.DbPersonManager.PersonCount, events, merge.NewPersons.Count));
            IDbFact stored = Db.DbFactManager.Get(birth.ID);
            Assert.Equal(birthYear, stored == null ? 0 : DateExtensions.DecodeDate(stored.Date).Year);
        }

        [Fact]
        public void MergeStoresTheOrdinanceStatusOnThePersonsFamilySearchRecord()
        {
            PM3toVelbelioMerge import = new PM3toVelbelioMerge();
            import.ImportContainer(Db, Family());
            int child = (int)import.NewPersons[2];
            // The external record must exist before the merge. The merge writes OrdinanceStatus
            // into its Status, which is found again by the same type number and person.
            Db.DbPersonExternalManager.SetExternalId(4, child, "FS-3");
            Container update = new Container();
            update.Persons.Add(new FsPerson { Gid = new GID(child.ToString()), UpdateState = UpdateStateEnum.Modified, OrdinanceStatus = "Ready" });

            new PM3toVelbelioMerge().MergeContainer(Db, update);

            Assert.Equal("Ready", Db.DbPersonExternalManager.Get(Db.DbPersonExternalManager.FindPersonExternal(4, child)).Status);
        }

        /// <summary>Couples come only from Adopted/Child relations; a child link needs its couple, except for one parent.</summary>
        [Theory]
        [InlineData("spouses", 0, 0)]
        [InlineData("parentsWithoutCouple", 0, 0)]
        [InlineData("motherOnly", 1, 1)]
        public void MergeBuildsRelationshipsFromTheFamilyRelations(string shape, int couples, int childLinks)
        {
            Container container = new Container();
            // Only the spouses shape gives John a relation, and a Spouse relation yields no
            // couple.
            container.Persons.Add(Person("1", "John", "Smith", GenderType.Male, 1900,
                shape == "spouses" ? new[] { Rel(FamilyRelationType.Spouse, "2") } : new FamilyRelation[0]));
            container.Persons.Add(Person("2", "Mary", "Jones", GenderType.Female, 1902));
            // parentsWithoutCouple names both parents with no Adopted or Child relation between
            // them, so no link is made. motherOnly still yields a couple.
            container.Persons.Add(Person("3", "Tom", "Smith", GenderType.Male, 1930,
                shape == "parentsWithoutCouple" ? new[] { Rel(FamilyRelationType.Father, "1"), Rel(FamilyRelationType.Mother, "2") }
                : shape == "motherOnly" ? new[] { Rel(FamilyRelationType.Mother, "2") } : new FamilyRelation[0]));

            PM3toVelbelioMerge merge = new PM3toVelbelioMerge();
            merge.ImportContainer(Db, container);

            Assert.Equal((couples, childLinks), (Db.DbRelationshipManager.GetAll().Count, ChildLinks().Count));
            if (shape == "motherOnly")
            {
                IDbRelationship rel = Db.DbRelationshipManager.GetAll()[0];
                // The single-parent couple leaves the first slot at 0 and puts the mother,
                // NewPersons[1], second.
                Assert.Equal((0, (int)merge.NewPersons[1]), (rel.Person1ID, rel.Person2ID));
            }
        }

        [Fact]
        public void MergeRemovesOnePartnerRelationshipsThatHoldNothing()
        {
            // A relationship with one partner and no second, no child and no fact. Merging even an
            // empty container removes it.
            IDbPerson single = Db.DbPersonManager.CreatePerson(0, Guid.Empty);
            Db.DbRelationshipManager.CreateRelationship(single, null);

            new PM3toVelbelioMerge().MergeContainer(Db, new Container());

            Assert.Empty(Db.DbRelationshipManager.GetAll());
        }

        [Fact]
        public void MergeReportsARelationItCannotMerge()
        {
            Container container = new Container();
            container.Persons.Add(Person("1", "John", "Smith", GenderType.Male, 1900, Rel(FamilyRelationType.Adopted, "9")));

            // The Adopted relation points at GID 9, which the container lacks, and the lookup
            // failure comes out wrapped in a plain Exception.
            Exception error = Assert.Throws<Exception>(() => new PM3toVelbelioMerge().ImportContainer(Db, container));
            Assert.IsType<KeyNotFoundException>(error.InnerException);
        }

        /// <summary>
        /// A deleted link to a father alone is removed; new parents who both come first take the
        /// preference from the old link, which stays.
        /// </summary>
        [Fact]
        public void MergeChangesTheLinksOfAChildToItsParents()
        {
            Container fatherOnly = new Container();
            fatherOnly.Persons.Add(Person("1", "John", "Smith", GenderType.Male, 1900));
            fatherOnly.Persons.Add(Person("3", "Tom", "Smith", GenderType.Male, 1930, Rel(FamilyRelationType.Father, "1")));
            PM3toVelbelioMerge import = new PM3toVelbelioMerge();
            import.ImportContainer(Db, fatherOnly);
            Container deletion = new Container();
            deletion.Persons.Add(new FsPerson { Gid = new GID(import.NewPersons[0].ToString()) });
            // The relation carries the existing link's ID and the Deleted state; together they
            // remove that one link.
            deletion.Persons.Add(new FsPerson { Gid = new GID(import.NewPersons[1].ToString()), Family = { new FamilyRelation {
                Type = FamilyRelationType.Father, TargetGid = new GID(import.NewPersons[0].ToString()),
                UpdateState = UpdateStateEnum.Deleted, Id = Assert.Single(ChildLinks()).ID.ToString() } } });
            new PM3toVelbelioMerge().MergeContainer(Db, deletion);
            Assert.Empty(ChildLinks());

            PM3toVelbelioMerge family = new PM3toVelbelioMerge();
            family.ImportContainer(Db, Family());
            // The first part left no links, so the family import's link is the only one.
            IDbChildRelationship old = Assert.Single(ChildLinks());
            string child = family.NewPersons[2].ToString();
            // The old link is made the child's preferred link before the merge, so the test can
            // see the preference move.
            Db.DbPersonManager.Get(int.Parse(child)).PreferredChildRelationshipId = old.ID;
            Container parents = new Container();
            parents.Persons.Add(new FsPerson { Gid = new GID(child), Family = {
                new FamilyRelation { Type = FamilyRelationType.Father, TargetGid = new GID("8"), UpdateState = UpdateStateEnum.New, Priority = 1 },
                new FamilyRelation { Type = FamilyRelationType.Mother, TargetGid = new GID("9"), UpdateState = UpdateStateEnum.New, Priority = 1 } } });
            parents.Persons.Add(Person("8", "Bob", "Hart", GenderType.Male, 1901, Rel(FamilyRelationType.Adopted, "9")));
            parents.Persons.Add(Person("9", "Eve", "Hart", GenderType.Female, 1903, Rel(FamilyRelationType.Child, "8")));
            // Person leaves UpdateState unset, so the two new parents and their couple relation
            // are marked New by hand. The first entry, the child, is skipped.
            foreach (Person person in parents.Persons.Skip(1))
            {
                person.UpdateState = person.Family[0].UpdateState = UpdateStateEnum.New;
            }
            new PM3toVelbelioMerge().MergeContainer(Db, parents);

            IList<IDbChildRelationship> links = ChildLinks().OrderBy(l => l.ID).ToList();
            // Ordered by ID, the old link stays but is no longer preferred, and the link added
            // last, to the new couple, is preferred.
            Assert.Equal(new[] { (old.ID, false), (links.Last().ID, true) }, links.Select(l => (l.ID, l.Preferred)));
        }

        [Fact]
        public void MergePutsEachFactWhereItsTypeBelongs()
        {
            Container container = Family();
            FsPerson father = (FsPerson)container.Persons[0];
            father.Events[0].Place = "Boston";
            // This is a second birth with a full date and Priority 1. The assert below shows that
            // it, not the year-only birth, becomes preferred.
            father.Events.Add(new Event { Type = BirthEvent, Date = "3 Mar 1899", Place = "Boston", Priority = 1 });
            father.Events.Add(new Event { Type = (EventType)24, Date = "1970", Place = "Boston" });
            // Type 19 has no fact type, so no fact for it appears in the list below.
            father.Events.Add(new Event { Type = (EventType)19, Date = "1950" });
            // TargetGid makes this marriage a fact of the couple with person 2, not of the father.
            father.Events.Add(new Event { Type = (EventType)47, Date = "1925", TargetGid = new GID("2") });
            father.Identifiers.Add(new Identifier { Type = IdentifierType.Ancestry, Value = "A-17" });

            PM3toVelbelioMerge merge = new PM3toVelbelioMerge();
            merge.ImportContainer(Db, container);

            IDbPerson person = Db.DbPersonManager.Get((int)merge.NewPersons[0]);
            // In the sorted fact types, the identifier lands on type 53 and both births are kept.
            // Neither the type 19 event nor the marriage is on the person.
            Assert.Equal(new[] { FactTypeData.Name, FactTypeData.Birth, FactTypeData.Birth, FactTypeData.Death, FactTypeData.Sex, 53 },
                person.Facts.Select(f => f.FactTypeId).OrderBy(t => t));
            Assert.Equal("A-17", person.GetFactPreferred(53).Text);
            Assert.Equal(1899, DateExtensions.DecodeDate(person.GetFactPreferred(FactTypeData.Birth).Date).Year);
            // The three Boston events share one place ID.
            Assert.Single(person.Facts.Select(f => f.PlaceID).Where(id => id != 0).Distinct());
            IDbFact marriage = Assert.Single(Db.DbRelationshipManager.GetAll()[0].Facts);
            Assert.Equal((FactTypeData.Marriage, 1925), (marriage.FactTypeId, DateExtensions.DecodeDate(marriage.Date).Year));
        }

        [Fact]
        public void PlaceMigrationCountsTheTreesPlaces()
        {
            // Boston is created twice, yet the provider counts 2 places, so the repeated name
            // counts once.
            Db.DbPlaceManager.CreatePlace("Boston");
            Db.DbPlaceManager.CreatePlace("Salem");
            Db.DbPlaceManager.CreatePlace("Boston");

            Assert.Equal(2, new VELBELIO.Data.NextDB.Migration.DFPlaceProvider(Db.DbPlaceManager).GetCount());
        }
    }
}
