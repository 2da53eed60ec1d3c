/*
 * Exercises the record kinds around people and facts (sources and citations, notes, tasks, tags,
 * web links, settings, publications, history, sticky notes, contacts, search hints, workspace
 * nodes, DNA matches and watermarks) against the tree the TestTree base supplies as Db. Most facts
 * create records through Db's managers, call Reopen, and then check counts, lookups and links
 * through the instance Reopen yields rather than the objects made before it. Two private helpers
 * build shared fixtures: a bare person, and a citation of a master source carrying a page and a
 * web link. The theories at the end pin down filtering, ordering and matching rules with one data
 * row per case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TaldaTor.Shared;
using TaldaTor.Shared.Contacts;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Data;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>Sources, notes, tasks, tags, settings and the other record kinds, each through the library's start on a temporary tree file.</summary>
    public class RecordKindsTests : TestTree
    {
        /// <summary>A person without facts.</summary>
        private IDbPerson AddPerson()
        {
            // The zero and the empty Guid are passed as they stand; callers use the returned
            // person's ID, or pass the person as the record that facts, notes, tasks, tags, links
            // and hints hang from.
            return Db.DbPersonManager.CreatePerson(0, Guid.Empty);
        }

        /// <summary>
        /// Exposes Db through IDbManagersProvider, so the hint managers, ManagerByID and
        /// DbManagersList can be reached without a cast at each use.
        /// </summary>
        private IDbManagersProvider Managers => Db;

        /// <summary>A citation on page "p. 12" of the master source "Census", with a web link.</summary>
        private (IDbMasterSource, IDbSource, IDbWebLink) AddCitation()
        {
            IDbMasterSource census = Db.DbMasterSourceManager.CreateMasterSource("Census");
            IDbSource citation = Db.DbCitationManager.CreateSource();
            // The citation is tied to its master source by ID and saved before the web link is
            // made; the FindCitation theory matches on this page text and on this master source.
            citation.MasterSourceID = census.ID;
            citation.PageNumber = "p. 12";
            citation.Save();
            // The link is created against the citation rather than a person, so
            // GetCitationIdByWebLinkId and the URL rows of the FindCitation theory reach the
            // citation through it.
            IDbWebLink link = Db.DbWebLinkManager.CreateWebLink(citation);
            link.Url = "https://example.org/c";
            link.Save();
            return (census, citation, link);
        }

        #region Jobs

        [Fact]
        public void MasterSourcesAndRepositories()
        {
            IDbRepository archive = Db.DbRepositoryManager.CreateRepository("State Archive");
            IDbMasterSource census = Db.DbMasterSourceManager.CreateMasterSource("1900 Census");
            // Only this master source gets a repository; the second one stays without one, which
            // the association check below depends on.
            census.RepositoryID = archive.ID;
            census.Save();
            Db.DbMasterSourceManager.CreateMasterSource("Parish book");

            Reopen();
            Assert.Equal((2, 1), (Db.DbMasterSourceManager.MasterSourceCount, Db.DbRepositoryManager.RepositoryCount));
            // The archive's associated master sources hold census alone, because the parish book
            // was never given a RepositoryID.
            Assert.Equal(new[] { census.ID }, Db.DbMasterSourceManager.AssociatedMasterSources(Db.DbRepositoryManager.Get(archive.ID)).Select(m => m.ID));
            Assert.Equal(2, Db.DbMasterSourceManager.GetAllIDs().Count);
            Assert.Equal(new[] { archive.ID }, Db.DbRepositoryManager.GetAllIDs());
            // Item2 of each spell-check tuple is the title; creation order and alphabetical order
            // give the same sequence here, so either would pass.
            Assert.Equal(new[] { "1900 Census", "Parish book" }, ((IExtendedDbMasterSourceManager)Db.DbMasterSourceManager).GetMasterSourceInfoForSpellCheck().Select(t => t.Item2));
            // GetSortedByTitle returns a task, and Result blocks until it finishes before its
            // count is read.
            Assert.Equal(2, Db.DbMasterSourceManager.GetSortedByTitle(new FormatInfo()).Result.Count);
        }

        [Fact]
        public void CiteASourceOnAFact()
        {
            IDbPerson person = AddPerson();
            IDbFact birth = AddFact(person, FactTypeData.Birth, preferred: false);
            IDbRepository archive = Db.DbRepositoryManager.CreateRepository("Archive");
            IDbMasterSource census = Db.DbMasterSourceManager.CreateMasterSource("Census");
            census.RepositoryID = archive.ID;
            census.Save();
            IDbSource citation = Db.DbCitationManager.CreateSource();
            citation.MasterSourceID = census.ID;
            citation.Save();
            Assert.True(Db.DbCitationLinkManager.AddSource(birth, citation));

            Reopen();
            // The fact is fetched again by ID so the citation lookup runs against a record of the
            // reopened instance.
            birth = Db.DbFactManager.Get(birth.ID);
            Assert.Equal(new[] { citation.ID }, Db.DbCitationLinkManager.GetSources(birth).Select(s => s.ID));
            // The citation is found from the person's ID although it is linked only to the birth
            // fact, so the lookup follows the person's facts to their sources.
            Assert.Equal(new[] { citation.ID }, Db.DbCitationManager.GetRelatedSourcesIds(person.ID));
            // The count reaches the repository through the master source: citation, then census,
            // then archive, giving one.
            Assert.Equal(1, Db.DbCitationManager.GetAssociatedSourcesCount(Db.DbRepositoryManager.Get(archive.ID)));
            Assert.Equal(1, Db.DbCitationManager.SourceCount);

            // RemoveSourceForFacts takes a set of fact IDs, so one call can unlink the citation
            // from several facts; here the set holds the birth alone.
            Db.DbCitationLinkManager.RemoveSourceForFacts(new HashSet<long> { birth.ID }, Db.DbCitationManager.Get(citation.ID));
            Assert.Empty(Db.DbCitationLinkManager.GetSources(Db.DbFactManager.Get(birth.ID)));
        }

        [Fact]
        public void FindAndListCitations()
        {
            var (_, citation, link) = AddCitation();
            Assert.Equal(new[] { citation.ID }, Db.DbCitationManager.GetCitationIdByWebLinkId(link.ID));
            // The new citation is linked to no record yet, so the default filter lists it as
            // unlinked.
            Assert.Equal(new[] { citation.ID }, Db.DbCitationManager.GetUnlinkedSources(default(SourceListFilterType)).Select(s => s.ID));
            // Only the page and the master source title are given; every other criterion is null
            // and the format is a fresh FormatInfo.
            Assert.Equal(citation.ID, Db.DbCitationManager.FindCitation(null, null, "p. 12", null, "Census", null, null, new FormatInfo()));

            // Linking the citation to any record, here a new person, is enough to take it off the
            // unlinked list.
            Db.DbCitationLinkManager.AddSource(AddPerson(), citation);
            Assert.Empty(Db.DbCitationManager.GetUnlinkedSources(default(SourceListFilterType)));
        }

        [Fact]
        public void NotesOnARecord()
        {
            IDbPerson person = AddPerson();
            // The second argument is the note's category, which GetFirstNoteWithCategory matches
            // below.
            IDbNote note = Db.DbNoteManager.CreateNote(person, "Research");
            note.Text = "Check the 1900 census";
            note.Save();

            Reopen();
            person = Db.DbPersonManager.Get(person.ID);
            Assert.Equal(1, Db.DbNoteManager.GetNotesCount(person));
            Assert.Equal(note.ID, Db.DbNoteManager.GetFirstNoteWithCategory(person, "Research", false).ID);
            // Contains rather than Equal, so the check holds even if other person IDs are returned
            // for the same note.
            Assert.Contains(person.ID, Db.DbPersonManager.GetPersonIdsByNoteId(note.ID));
        }

        [Fact]
        public void ResearchTasks()
        {
            IDbPerson person = AddPerson();
            IDbTask task = Db.DbTaskManager.CreateTask("Find census", person);
            // The task data supplies text, due date and completion in one step; the checks after
            // reopening show all three were stored.
            Db.DbTaskManager.InitializeDbTaskWithTaskData(task, new TaskData { Text = "Find census", DueDate = new DateTime(2030, 5, 1), Complete = true });
            // Created without a record, this task is the one GetUnlinkedTasks must return.
            IDbTask loose = Db.DbTaskManager.CreateTask("Order records");
            loose.SystemTask = true;
            loose.Save();
            // The last argument scopes the tag to the task table, which lets it be attached to the
            // loose task.
            IDbTag tag = Db.DbTagManager.CreateTag(0, "Urgent", false, null, false, (int)NextDbUtil.TableID.Task);
            Db.DbTagLinkManager.AttachTag(loose, tag);

            Reopen();
            IDbTask stored = Db.DbTaskManager.GetTasks(Db.DbPersonManager.Get(person.ID)).Single();
            // Only the date part of DueDate is compared, so a time of day added on storage would
            // not fail the check; SystemTask stays false for the task that was never marked.
            Assert.Equal((new DateTime(2030, 5, 1), true, false), (stored.DueDate.Date, stored.Complete, stored.SystemTask));
            Assert.True(Db.DbTaskManager.GetUnlinkedTasks().Single().SystemTask);
            Assert.Equal(new[] { loose.ID }, Db.DbTaskManager.GetTaskIdsByTagId(tag.ID));
        }

        [Fact]
        public void TagsOnPeople()
        {
            IDbPerson person = AddPerson();
            IDbFact birth = AddFact(person, FactTypeData.Birth, preferred: false);
            // This tag is scoped to the person table; the next one, scoped to facts, is made so
            // that the person-scoped list below has something to leave out.
            IDbTag tag = Db.DbTagManager.CreateTag(0, "To research", false, 3, true, (int)NextDbUtil.TableID.Person);
            Db.DbTagManager.CreateTag(0, "Fact tag", false, null, false, (int)NextDbUtil.TableID.Fact);
            Db.DbTagLinkManager.AttachTag(person, tag);
            // The person-scoped tag is also attached to the fact; the zero count below shows it
            // does not register there.
            Db.DbTagLinkManager.AttachTag(birth, tag);

            Reopen();
            person = Db.DbPersonManager.Get(person.ID);
            tag = Db.DbTagManager.Get(tag.ID);
            Assert.Equal(1, Db.DbTagManager.GetTagsCount(person));
            Assert.Equal(0, Db.DbTagManager.GetTagsCount(Db.DbFactManager.Get(birth.ID)));
            Assert.Equal(new[] { person.ID }, Db.DbPersonManager.GetPersonIdsByTagId(tag.ID));
            // Only person-scoped tags are listed, so the fact-scoped tag does not appear.
            Assert.Equal(new[] { "To research" }, Db.DbTagManager.GetUniqueNameSortedTagsForTable((int)NextDbUtil.TableID.Person).Select(t => t.Name));
            Db.DbTagLinkManager.DetachTag(person, tag);
            // After detaching from the person the tag has no associated object at all, so the
            // earlier attach to the fact left no link behind.
            Assert.False(Db.DbTagLinkManager.HasAssociatedObject(tag));
        }

        [Fact]
        public void WebLinksOfAPerson()
        {
            IDbPerson person = AddPerson();
            IDbWebLink link = Db.DbWebLinkManager.CreateWebLink(person);
            link.Url = "https://example.org/census";
            link.Save();

            Reopen();
            Assert.Equal("https://example.org/census", Db.DbWebLinkManager.GetWebLinks(Db.DbPersonManager.Get(person.ID)).Single().Url);
            Assert.Equal(new[] { person.ID }, Db.DbPersonManager.GetPersonIdsByWebLinkId(link.ID));
        }

        [Fact]
        public void TreeSettings()
        {
            IDbSettingsManager settings = Db.DbSettingsManager;
            // The value written as SyncVersion is read back after reopening through
            // LatestSyncVersion, as a long.
            settings.SyncVersion = 7;
            settings.HomePerson = AddPerson().ID;
            // The flag is written as a raw key and text value, and read back below through the
            // typed FilePrivatized property of the concrete DbSettingsManager.
            settings.SetValue("FilePrivitized", bool.TrueString);
            settings.HomePersonPicture = new Bitmap(4, 4);
            // The home person's ID is kept in a local because the settings variable is replaced
            // after reopening.
            int home = settings.HomePerson;

            Reopen();
            settings = Db.DbSettingsManager;
            Assert.Equal((home, 7L, true), (settings.HomePerson, settings.LatestSyncVersion, ((DbSettingsManager)settings).FilePrivatized));
            // The home person is also readable as a plain setting whose value is the ID in text
            // form.
            Assert.Equal(home.ToString(), settings.Get("HomePerson").Value);
            // Only the picture's size is compared, so the stored image must keep its 4 by 4
            // dimensions.
            Assert.Equal(new Size(4, 4), settings.HomePersonPicture.Size);
        }

        [Fact]
        public void SavedPublications()
        {
            IDbPublication publication = Db.DbPublicationManager.CreatePublication();
            publication.Name = "Pedigree 1";
            publication.Save();

            Reopen();
            // Lookup by name yields the publication's ID, and null for a name no publication has.
            Assert.Equal(publication.ID, Db.DbPublicationManager.GetPublicationWithName("Pedigree 1"));
            Assert.Null(Db.DbPublicationManager.GetPublicationWithName("Pedigree 2"));
        }

        [Fact]
        public void HistoryList()
        {
            // Any single entry type serves; all three items use the same one, so the removal by
            // type below is decided by the first argument alone.
            var type = (HistoryEntryType)1;
            // Two items share the first argument 7 and one has 8, so removing by 7 later must take
            // exactly two.
            Db.DbHistoryListManager.AddHistoryItem(7, "Edit", "a", type, new DateTime(2026, 1, 1));
            Db.DbHistoryListManager.AddHistoryItem(7, "Edit", "b", type, new DateTime(2026, 1, 2));
            Db.DbHistoryListManager.AddHistoryItem(8, "View", "c", type, new DateTime(2026, 1, 3));

            Reopen();
            // The top item is the one with "c", added last and carrying the latest time; the
            // remaining descriptions show it is gone.
            Assert.True(Db.DbHistoryListManager.RemoveTopHistoryItem());
            // The descriptions are sorted before comparing because GetAll's order is not what is
            // checked.
            Assert.Equal(new[] { "a", "b" }, Db.DbHistoryListManager.GetAll().Select(h => h.ActionDescription).OrderBy(d => d));
            // RemoveHistoryItem returns how many items it removed, here both items for 7.
            Assert.Equal(2, Db.DbHistoryListManager.RemoveHistoryItem(7, type));
            // With every item gone, removing the top item on a freshly reopened tree reports
            // false.
            Assert.False(Reopen().DbHistoryListManager.RemoveTopHistoryItem());
        }

        [Fact]
        public void StickyNotes()
        {
            IDbStickyNoteManager notes = Db.DbStickyNoteManager;
            // The time is UTC and is used both for creation and for the other date argument of
            // each note.
            DateTime day = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            // The creator address is written in mixed case here and in lower case on the next
            // note, which the distinct-email and date checks below rely on.
            IDbStickyNote first = notes.CreateStickyNote(5, "Ann", "n1", "hi", "Ann@Example.org", "ann", null, null, false, day, day);
            notes.CreateStickyNote(5, "Ann", "n2", "again", "ann@example.org", "ann", null, null, false, day.AddDays(2), day);
            // This note is for person 0 and passes true where the others pass false; the counts
            // below treat it as deleted.
            notes.CreateStickyNote(0, null, "n3", "loose", "bob@example.org", "bob", null, null, true, day, day);
            first.ProcessingStatus = ProcessingStatus.Completed;
            first.Save();

            Reopen();
            notes = Db.DbStickyNoteManager;
            // Two live notes, the flagged one as deleted, the first as completed and two unread:
            // the deleted note is left out of the plain count.
            Assert.Equal((2, 1, 1, 2), (notes.GetNotesCount(), notes.GetDeletedNotesCount(), notes.GetCompletedStickyNoteCount(), notes.GetUnreadNotesCount()));
            // The two casings of Ann's address give one entry, the first casing kept, and the
            // deleted note's creator is still listed.
            Assert.Equal(new[] { "Ann@Example.org", "bob@example.org" }, notes.GetAllCreatorEmails());
            // The address is matched regardless of case, and the later of Ann's two creation times
            // (two days after the first) is returned.
            Assert.Equal(day.AddDays(2), notes.GetLastSNCreationDate("ANN@example.org"));
            // Only the note whose status was changed and saved is pending.
            Assert.Equal(new[] { first.ID }, notes.GetPendingChangesItems().Select(n => n.ID));
            // Person 5 has two notes; the first is completed, leaving one.
            Assert.Equal(1, notes.GetNotCompletedNotesCountForPerson(5));
        }

        [Fact]
        public void ContactsAndTheirDetails()
        {
            // This detail links to person 5 and group g1; the next one has neither and never gets
            // a contact, so it is the one removal drops later.
            IDbContactDetail detail = Db.DbContactDetailManager.CreateContactDetail("Lee", "Ann", null, null, "F", null, null, 5, ContactProvider.VelbelioDesktop, "p1", "g1");
            Db.DbContactDetailManager.CreateContactDetail("Orphan", "Olga", null, null, "F", null, null, null, ContactProvider.VelbelioDesktop, "p2", null);
            Db.DbContactManager.CreateContact("ann@example.org", InvitationSourcesType.Guest, InvitationStatus.Pending, false, "me", detail);

            Reopen();
            IDbContactManager contacts = Db.DbContactManager;
            // The stored address is found although the query differs in case.
            Assert.True(contacts.ContainsInvitationSource("ANN@example.org"));
            // A pending invitation counts as not sent; after the status is set to Sent it moves to
            // the invited guest count.
            Assert.Equal((1L, 0L), (contacts.InvitationNotSentCount(), contacts.InvitedGuestCount()));
            contacts.SetInvitedStatusForEmails(new[] { "ann@example.org" }, InvitationStatus.Sent);
            Assert.Equal((0L, 1L), (contacts.InvitationNotSentCount(), contacts.InvitedGuestCount()));
            Assert.Equal(new[] { "ann@example.org" }, contacts.GetInvitationSourcesByGroupAndStatus("g1", InvitationStatus.Sent, null));
            Assert.Equal(new[] { 5L }, contacts.GetPersonIDs());
            // The groups map gives each group the detail ID and a display name built as first name
            // then family name, so ("Lee", "Ann") becomes "Ann Lee".
            Assert.Equal((detail.ID, "Ann Lee"), contacts.GetGuestsGroupsDict()["g1"]);
            Assert.True(Db.DbContactDetailManager.ContainsContact(ContactProvider.VelbelioDesktop, "p1"));
            Assert.False(Db.DbContactDetailManager.ContainsContact(ContactProvider.VelbelioDesktop, "p9"));

            // Removing details without a source drops only the one that no contact refers to,
            // taking the count from two to one.
            Db.DbContactDetailManager.RemoveItemsWithoutSources();
            // Stopping sharing keeps the contact and sets its status to NotInvited, as the next
            // check shows.
            contacts.StopSharingForEmail("ann@example.org");
            Assert.Equal(new[] { ("ann@example.org", InvitationStatus.NotInvited) }, contacts.GetInvitationSources(null));
            Assert.Equal(1, Db.DbContactDetailManager.ObjectsCount);
        }

        [Fact]
        public void GuestsWhoseGroupNoOtherContactHasAreRemoved()
        {
            IDbContactDetail guest = Db.DbContactDetailManager.CreateContactDetail("Lee", "Ann", null, null, "F", null, null, 5, ContactProvider.VelbelioDesktop, "p1", "g1");
            IDbContactDetail noGroup = Db.DbContactDetailManager.CreateContactDetail("Orphan", "Olga", null, null, "F", null, null, null, ContactProvider.VelbelioDesktop, "p2", null);
            Db.DbContactManager.CreateContact("ann@example.org", InvitationSourcesType.Guest, InvitationStatus.Pending, false, "me", guest);
            Db.DbContactManager.CreateContact("olga@example.org", InvitationSourcesType.None, InvitationStatus.Pending, false, "me", noGroup);

            // Ann's contact, a Guest with a group and a pending status, is removed, while Olga's,
            // of type None and without a group, stays.
            Db.DbContactManager.RemoveHiddenNotInvitedGuests();

            Assert.Equal(new[] { "olga@example.org" }, Db.DbContactManager.GetInvitationSources(null).Select(s => s.InvitationSource));
        }

        [Fact]
        public void RemovingAContactDetailUnlinksItsContacts()
        {
            IDbContactDetail detail = Db.DbContactDetailManager.CreateContactDetail("Lee", "Ann", null, null, "F", null, null, 5, ContactProvider.VelbelioDesktop, "p1", "g1");
            IDbContact contact = Db.DbContactManager.CreateContact("ann@example.org", InvitationSourcesType.Guest, InvitationStatus.Pending, false, "me", detail);
            detail.Remove();
            // The contact row is read raw through AsDictionary after reopening; Convert.ToInt32
            // accepts whichever numeric type the store returns, and zero shows the removed detail
            // was unlinked.
            Assert.Equal(0, Convert.ToInt32(((NextDbRecord)Reopen().DbContactManager.GetDataObject(contact.ID)).AsDictionary()["ContactDetailID"]));
        }

        [Fact]
        public void SearchServiceHints()
        {
            IDbPerson person = AddPerson();
            ISearcheServiceHint hints = Managers.DbFamilySearchHintManager;
            hints.AcceptMatchForPerson("M1", person.ID);
            hints.IgnoreMatchForPerson("M2", person.ID);
            // This match goes to the other hint manager and must not show up in the lists of the
            // first.
            Managers.DbFindMyPastHintManager.AcceptMatchForPerson("M3", person.ID);

            Reopen();
            hints = Managers.DbFamilySearchHintManager;
            Assert.Equal(SearchServiceMatchStatusType.Accepted, hints.StatusForMatch("M1", person.ID));
            Assert.Equal(new[] { "M2" }, hints.GetIgnoreListForPerson(person.ID));
            // The first manager's matches hold the accepted and the ignored one but not M3; they
            // are sorted because the return order is not checked.
            Assert.Equal(new[] { "M1", "M2" }, hints.GetAllMatchesForPerson(person.ID).OrderBy(m => m));
            Assert.True(Db.DbPersonManager.Get(person.ID).Remove());
            // Removing the person also clears the hints kept for its ID.
            Assert.Empty(hints.GetAllMatchesForPerson(person.ID));
        }

        [Fact]
        public void ResearchWorkspaceNodesAndTheirMedia()
        {
            IDbAWNode root = Db.DbAwNodeManager.CreateAWNode(null, 0L, DbAWNodeObjectType.Text, 2, "root");
            // Passing root as the first argument makes these two nodes its children, which
            // GetChildrenNodes counts below.
            Db.DbAwNodeManager.CreateAWNode(root, 0L, DbAWNodeObjectType.Text, 0, "a");
            Db.DbAwNodeManager.CreateAWNode(root, 0L, DbAWNodeObjectType.Text, 0, "b");
            // Media are attached by node ID rather than by node object.
            Db.DbAwNodeMediaManager.CreateAWNodeMedia(root.ID, "scan.jpg");

            Reopen();
            root = Db.DbAwNodeManager.GetNode(root.ID);
            Assert.Equal(2, Db.DbAwNodeManager.GetChildrenNodes(root).Count);
            Assert.Single(Db.DbAwNodeMediaManager.GetNodeMedia(root.ID));
        }

        [Fact]
        public void DnaMatchesAndWatermarksThroughTheManagerList()
        {
            // Both managers are reached by table ID instead of named properties; after reopening
            // the DNA manager is also fetched by indexing DbManagersList with the same ID,
            // covering both routes.
            var watermarks = (IDbWatermarkManager)Managers.ManagerByID(NextDbUtil.TableID.Watermark);
            var matches = (IDbDnaMatchManager)Managers.ManagerByID(NextDbUtil.TableID.DnaMatch);
            // Rows are inserted as raw column-name dictionaries, bypassing the typed create
            // methods.
            watermarks.InsertDataObject(new Dictionary<string, object> { { "Name", watermarks.DefaultWatermarkName }, { "Options", "{}" } });
            matches.InsertDataObject(new Dictionary<string, object> { { "DnaFactID", 9L }, { "MatchKitID", "K1" }, { "Centimorgans", 42.5 } });

            Reopen();
            watermarks = (IDbWatermarkManager)Managers.ManagerByID(NextDbUtil.TableID.Watermark);
            Assert.Single(((IDbDnaMatchManager)Managers.DbManagersList[(int)NextDbUtil.TableID.DnaMatch]).GetDnaMatches(9));
            Assert.Equal(1, watermarks.ObjectsCount);
            watermarks.DeleteWatermark(watermarks.DefaultWatermarkName);
            // Deleting a name that matches no watermark does not throw and leaves the count at
            // zero.
            watermarks.DeleteWatermark("missing");
            Assert.Equal(0, watermarks.ObjectsCount);
        }

        #endregion

        #region Rules

        [Theory]
        [InlineData(false, false, new long[] { 5 })]
        [InlineData(true, false, new long[] { 5, 6 })]
        [InlineData(true, true, new long[] { 0, 5, 6 })]
        public void StickyNotePeopleSkipDeletedAndOptionallyArchivedAndUnassigned(bool includeArchived, bool includeUnassigned, long[] expected)
        {
            DateTime now = DateTime.UtcNow;
            // Four notes: person 5 open, person 7 flagged as deleted, person 0 unassigned, and
            // person 6 completed below, which counts as archived.
            Db.DbStickyNoteManager.CreateStickyNote(5, null, "a", "", "x@y", "", null, null, false, now, now);
            Db.DbStickyNoteManager.CreateStickyNote(7, null, "b", "", "x@y", "", null, null, true, now, now);
            Db.DbStickyNoteManager.CreateStickyNote(0, null, "c", "", "x@y", "", null, null, false, now, now);
            IDbStickyNote archived = Db.DbStickyNoteManager.CreateStickyNote(6, null, "d", "", "x@y", "", null, null, false, now, now);
            archived.ProcessingStatus = ProcessingStatus.Completed;
            archived.Save();
            // Person 7 never appears; 6 is added only with archived notes, and 0 only with
            // unassigned ones, so true and true give 0, 5, 6 in ascending order.
            Assert.Equal(expected, Db.DbStickyNoteManager.GetStickyNotePersonIDs(includeArchived, includeUnassigned));
        }

        [Theory]
        [InlineData("Research", false, "research note")]
        [InlineData("Research", true, "plain note")]
        [InlineData("Other", false, null)]
        [InlineData("Other", true, "plain note")]
        public void FirstNoteWithCategoryTakesTheOldestAndEmptyOnlyWhenAsked(string category, bool alsoEmpty, string expected)
        {
            IDbPerson person = AddPerson();
            // The plain note has no category and is created first, so it is the older of the two.
            IDbNote plain = Db.DbNoteManager.CreateNote(person);
            plain.Text = "plain note";
            plain.Save();
            IDbNote research = Db.DbNoteManager.CreateNote(person, "Research");
            research.Text = "research note";
            research.Save();
            // Matching "Research" without empty categories gives the research note; allowing empty
            // ones gives the older plain note for either category; "Other" alone finds nothing and
            // yields null.
            Assert.Equal(expected, Db.DbNoteManager.GetFirstNoteWithCategory(person, category, alsoEmpty)?.Text);
        }

        [Theory]
        [InlineData("p. 12", "Census", null, true)]
        [InlineData("p. 13", "Census", null, false)]
        [InlineData("p. 12", "Other", null, false)]
        [InlineData("p. 12", null, "https://example.org/c", true)]
        [InlineData("p. 12", null, "https://example.org/x", false)]
        public void FindCitationMatchesPageMasterSourceAndUrl(string page, string masterTitle, string url, bool found)
        {
            var (census, citation, _) = AddCitation();
            // Rows that give a URL instead of a title identify the master source by its ID, so
            // those rows match on page and URL.
            int? masterId = masterTitle == null ? census.ID : (int?)null;
            // FindCitation returns -1 when no citation matches; here a wrong page, a wrong master
            // title or a wrong URL each causes it.
            Assert.Equal(found ? citation.ID : -1, Db.DbCitationManager.FindCitation(null, "", page, url, masterTitle, null, masterId, null));
        }

        [Fact]
        public void PreparedCitationListIsOrderedByTextAndSearchable()
        {
            // Result waits for the list to be built from ID-to-text pairs given out of order.
            var list = Db.DbCitationManager.CreatePrepareCitationSortedList(new Dictionary<int, string> { { 7, "census, p. 12" }, { 3, "Birth register" }, { 9, "Census 1900" } }).Result;
            // The order follows the text regardless of case: "Birth register" (3), "Census 1900"
            // (9), "census, p. 12" (7).
            Assert.Equal(new[] { 3, 9, 7 }, list.GetOrderedIDs());
            // Searching ignores case: the first match is index 1, the next after 1 is 2, and no
            // earlier match than 1 exists, giving -1; the indexer returns the text at a position.
            Assert.Equal((1, 2, -1, "census, p. 12"), (list.FindFirstIndex("CENSUS"), list.FindNextIndex("census", 1), list.FindPrevIndex("census", 1), list[2]));
        }

        #endregion
    }
}
