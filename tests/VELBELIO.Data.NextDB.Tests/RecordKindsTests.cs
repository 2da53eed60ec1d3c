using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using TaldaTor.Shared;
using TaldaTor.Shared.Contacts;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Extended;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>Sources, notes, tasks, tags, settings and the other record kinds, each through the library's start on a temporary tree file.</summary>
    public class RecordKindsTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "kinds-" + Guid.NewGuid().ToString("N") + ".db");
        private IVelbelioDatabaseNext _db;

        public void Dispose()
        {
            if (_db != null && _db.IsOpen)
            {
                _db.Close();
            }
            File.Delete(_file);
        }

        /// <summary>Closes the open tree, if any, and opens it again through config, factory and storage.</summary>
        private IVelbelioDatabaseNext Open()
        {
            if (_db != null && _db.IsOpen)
            {
                _db.Close();
            }
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(_file);
            return _db = factory.CreateDataProvider(factory.CreateStorageProvider(_file), true);
        }

        private static IDbPerson AddPerson(IVelbelioDatabaseNext db)
        {
            return db.DbPersonManager.CreatePerson(0, Guid.Empty);
        }

        private static IDbFact AddFact(IDbPerson person, int factType)
        {
            IDbFact fact = person.CreateFact(0, factType);
            fact.Save();
            return fact;
        }

        private static IDbManagersProvider Managers(IVelbelioDatabaseNext db) => db;

        #region Jobs

        [Fact]
        public void MasterSourcesAndRepositories()
        {
            IVelbelioDatabaseNext db = Open();
            IDbRepository archive = db.DbRepositoryManager.CreateRepository("State Archive");
            IDbMasterSource census = db.DbMasterSourceManager.CreateMasterSource("1900 Census");
            census.RepositoryID = archive.ID;
            census.Save();
            db.DbMasterSourceManager.CreateMasterSource("Parish book");

            db = Open();
            Assert.Equal((2, 1), (db.DbMasterSourceManager.MasterSourceCount, db.DbRepositoryManager.RepositoryCount));
            Assert.Equal(new[] { census.ID }, db.DbMasterSourceManager.AssociatedMasterSources(db.DbRepositoryManager.Get(archive.ID)).Select(m => m.ID));
            Assert.Equal(2, db.DbMasterSourceManager.GetAllIDs().Count);
            Assert.Equal(new[] { archive.ID }, db.DbRepositoryManager.GetAllIDs());
            Assert.Equal(new[] { "1900 Census", "Parish book" }, ((IExtendedDbMasterSourceManager)db.DbMasterSourceManager).GetMasterSourceInfoForSpellCheck().Select(t => t.Item2));
            Assert.Equal(2, db.DbMasterSourceManager.GetSortedByTitle(new FormatInfo()).Result.Count);
        }

        [Fact]
        public void CiteASourceOnAFact()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db);
            IDbFact birth = AddFact(person, FactTypeData.Birth);
            IDbRepository archive = db.DbRepositoryManager.CreateRepository("Archive");
            IDbMasterSource census = db.DbMasterSourceManager.CreateMasterSource("Census");
            census.RepositoryID = archive.ID;
            census.Save();
            IDbSource citation = db.DbCitationManager.CreateSource();
            citation.MasterSourceID = census.ID;
            citation.Save();
            Assert.True(db.DbCitationLinkManager.AddSource(birth, citation));

            db = Open();
            birth = db.DbFactManager.Get(birth.ID);
            Assert.Equal(new[] { citation.ID }, db.DbCitationLinkManager.GetSources(birth).Select(s => s.ID));
            Assert.Equal(new[] { citation.ID }, db.DbCitationManager.GetRelatedSourcesIds(person.ID));
            Assert.Equal(1, db.DbCitationManager.GetAssociatedSourcesCount(db.DbRepositoryManager.Get(archive.ID)));
            Assert.Equal(1, db.DbCitationManager.SourceCount);

            db.DbCitationLinkManager.RemoveSourceForFacts(new HashSet<long> { birth.ID }, db.DbCitationManager.Get(citation.ID));
            Assert.Empty(db.DbCitationLinkManager.GetSources(db.DbFactManager.Get(birth.ID)));
        }

        [Fact]
        public void FindAndListCitations()
        {
            IVelbelioDatabaseNext db = Open();
            IDbMasterSource census = db.DbMasterSourceManager.CreateMasterSource("Census");
            IDbSource citation = db.DbCitationManager.CreateSource();
            citation.MasterSourceID = census.ID;
            citation.PageNumber = "p. 12";
            citation.Save();
            IDbWebLink link = db.DbWebLinkManager.CreateWebLink(citation);
            link.Url = "https://example.org/c";
            link.Save();
            Assert.Equal(new[] { citation.ID }, db.DbCitationManager.GetCitationIdByWebLinkId(link.ID));
            Assert.Equal(new[] { citation.ID }, db.DbCitationManager.GetUnlinkedSources(default(SourceListFilterType)).Select(s => s.ID));
            Assert.Equal(citation.ID, db.DbCitationManager.FindCitation(null, null, "p. 12", null, "Census", null, null, new FormatInfo()));

            db.DbCitationLinkManager.AddSource(AddPerson(db), citation);
            Assert.Empty(db.DbCitationManager.GetUnlinkedSources(default(SourceListFilterType)));
        }

        [Fact]
        public void NotesOnARecord()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db);
            IDbNote note = db.DbNoteManager.CreateNote(person, "Research");
            note.Text = "Check the 1900 census";
            note.Save();

            db = Open();
            person = db.DbPersonManager.Get(person.ID);
            Assert.Equal(1, db.DbNoteManager.GetNotesCount(person));
            Assert.Equal(note.ID, db.DbNoteManager.GetFirstNoteWithCategory(person, "Research", false).ID);
            Assert.Contains(person.ID, db.DbPersonManager.GetPersonIdsByNoteId(note.ID));
        }

        [Fact]
        public void ResearchTasks()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db);
            IDbTask task = db.DbTaskManager.CreateTask("Find census", person);
            db.DbTaskManager.InitializeDbTaskWithTaskData(task, new TaskData { Text = "Find census", DueDate = new DateTime(2030, 5, 1), Complete = true });
            IDbTask loose = db.DbTaskManager.CreateTask("Order records");
            loose.SystemTask = true;
            loose.Save();
            IDbTag tag = db.DbTagManager.CreateTag(0, "Urgent", false, null, false, (int)NextDbUtil.TableID.Task);
            db.DbTagLinkManager.AttachTag(loose, tag);

            db = Open();
            IDbTask stored = db.DbTaskManager.GetTasks(db.DbPersonManager.Get(person.ID)).Single();
            Assert.Equal((new DateTime(2030, 5, 1), true, false), (stored.DueDate.Date, stored.Complete, stored.SystemTask));
            Assert.True(db.DbTaskManager.GetUnlinkedTasks().Single().SystemTask);
            Assert.Equal(new[] { loose.ID }, db.DbTaskManager.GetTaskIdsByTagId(tag.ID));
        }

        [Fact]
        public void TagsOnPeople()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db);
            IDbFact birth = AddFact(person, FactTypeData.Birth);
            IDbTag tag = db.DbTagManager.CreateTag(0, "To research", false, 3, true, (int)NextDbUtil.TableID.Person);
            db.DbTagManager.CreateTag(0, "Fact tag", false, null, false, (int)NextDbUtil.TableID.Fact);
            db.DbTagLinkManager.AttachTag(person, tag);
            db.DbTagLinkManager.AttachTag(birth, tag);

            db = Open();
            person = db.DbPersonManager.Get(person.ID);
            tag = db.DbTagManager.Get(tag.ID);
            Assert.Equal(1, db.DbTagManager.GetTagsCount(person));
            Assert.Equal(0, db.DbTagManager.GetTagsCount(db.DbFactManager.Get(birth.ID)));
            Assert.Equal(new[] { person.ID }, db.DbPersonManager.GetPersonIdsByTagId(tag.ID));
            Assert.Equal(new[] { "To research" }, db.DbTagManager.GetUniqueNameSortedTagsForTable((int)NextDbUtil.TableID.Person).Select(t => t.Name));
            db.DbTagLinkManager.DetachTag(person, tag);
            Assert.False(db.DbTagLinkManager.HasAssociatedObject(tag));
        }

        [Fact]
        public void WebLinksOfAPerson()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db);
            IDbWebLink link = db.DbWebLinkManager.CreateWebLink(person);
            link.Url = "https://example.org/census";
            link.Save();

            db = Open();
            Assert.Equal("https://example.org/census", db.DbWebLinkManager.GetWebLinks(db.DbPersonManager.Get(person.ID)).Single().Url);
            Assert.Equal(new[] { person.ID }, db.DbPersonManager.GetPersonIdsByWebLinkId(link.ID));
        }

        [Fact]
        public void TreeSettings()
        {
            IVelbelioDatabaseNext db = Open();
            IDbSettingsManager settings = db.DbSettingsManager;
            settings.SyncVersion = 7;
            settings.HomePerson = AddPerson(db).ID;
            settings.SetValue("FilePrivitized", bool.TrueString);
            settings.HomePersonPicture = new Bitmap(4, 4);
            int home = settings.HomePerson;

            db = Open();
            settings = db.DbSettingsManager;
            Assert.Equal((home, 7L, true), (settings.HomePerson, settings.LatestSyncVersion, ((DbSettingsManager)settings).FilePrivatized));
            Assert.Equal(home.ToString(), settings.Get("HomePerson").Value);
            Assert.Equal(new Size(4, 4), settings.HomePersonPicture.Size);
        }

        [Fact]
        public void SavedPublications()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPublication publication = db.DbPublicationManager.CreatePublication();
            publication.Name = "Pedigree 1";
            publication.Save();

            db = Open();
            Assert.Equal(publication.ID, db.DbPublicationManager.GetPublicationWithName("Pedigree 1"));
            Assert.Null(db.DbPublicationManager.GetPublicationWithName("Pedigree 2"));
        }

        [Fact]
        public void HistoryList()
        {
            IVelbelioDatabaseNext db = Open();
            var type = (HistoryEntryType)1;
            db.DbHistoryListManager.AddHistoryItem(7, "Edit", "a", type, new DateTime(2026, 1, 1));
            db.DbHistoryListManager.AddHistoryItem(7, "Edit", "b", type, new DateTime(2026, 1, 2));
            db.DbHistoryListManager.AddHistoryItem(8, "View", "c", type, new DateTime(2026, 1, 3));

            db = Open();
            Assert.True(db.DbHistoryListManager.RemoveTopHistoryItem());
            Assert.Equal(new[] { "a", "b" }, db.DbHistoryListManager.GetAll().Select(h => h.ActionDescription).OrderBy(d => d));
            Assert.Equal(2, db.DbHistoryListManager.RemoveHistoryItem(7, type));
            Assert.False(Open().DbHistoryListManager.RemoveTopHistoryItem());
        }

        [Fact]
        public void StickyNotes()
        {
            IVelbelioDatabaseNext db = Open();
            IDbStickyNoteManager notes = db.DbStickyNoteManager;
            DateTime day = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            IDbStickyNote first = notes.CreateStickyNote(5, "Ann", "n1", "hi", "Ann@Example.org", "ann", null, null, false, day, day);
            notes.CreateStickyNote(5, "Ann", "n2", "again", "ann@example.org", "ann", null, null, false, day.AddDays(2), day);
            notes.CreateStickyNote(0, null, "n3", "loose", "bob@example.org", "bob", null, null, true, day, day);
            first.ProcessingStatus = ProcessingStatus.Completed;
            first.Save();

            db = Open();
            notes = db.DbStickyNoteManager;
            Assert.Equal((2, 1, 1, 2), (notes.GetNotesCount(), notes.GetDeletedNotesCount(), notes.GetCompletedStickyNoteCount(), notes.GetUnreadNotesCount()));
            Assert.Equal(new[] { "Ann@Example.org", "bob@example.org" }, notes.GetAllCreatorEmails());
            Assert.Equal(day.AddDays(2), notes.GetLastSNCreationDate("ANN@example.org"));
            Assert.Equal(new[] { first.ID }, notes.GetPendingChangesItems().Select(n => n.ID));
            Assert.Equal(1, notes.GetNotCompletedNotesCountForPerson(5));
        }

        [Fact]
        public void ContactsAndTheirDetails()
        {
            IVelbelioDatabaseNext db = Open();
            IDbContactDetail detail = db.DbContactDetailManager.CreateContactDetail("Lee", "Ann", null, null, "F", null, null, 5, ContactProvider.VelbelioDesktop, "p1", "g1");
            db.DbContactDetailManager.CreateContactDetail("Orphan", "Olga", null, null, "F", null, null, null, ContactProvider.VelbelioDesktop, "p2", null);
            db.DbContactManager.CreateContact("ann@example.org", InvitationSourcesType.Guest, InvitationStatus.Pending, false, "me", detail);

            db = Open();
            IDbContactManager contacts = db.DbContactManager;
            Assert.True(contacts.ContainsInvitationSource("ANN@example.org"));
            Assert.Equal((1L, 0L), (contacts.InvitationNotSentCount(), contacts.InvitedGuestCount()));
            contacts.SetInvitedStatusForEmails(new[] { "ann@example.org" }, InvitationStatus.Sent);
            Assert.Equal((0L, 1L), (contacts.InvitationNotSentCount(), contacts.InvitedGuestCount()));
            Assert.Equal(new[] { "ann@example.org" }, contacts.GetInvitationSourcesByGroupAndStatus("g1", InvitationStatus.Sent, null));
            Assert.Equal(new[] { 5L }, contacts.GetPersonIDs());
            Assert.Equal((detail.ID, "Ann Lee"), contacts.GetGuestsGroupsDict()["g1"]);
            Assert.True(db.DbContactDetailManager.ContainsContact(ContactProvider.VelbelioDesktop, "p1"));
            Assert.False(db.DbContactDetailManager.ContainsContact(ContactProvider.VelbelioDesktop, "p9"));

            db.DbContactDetailManager.RemoveItemsWithoutSources();
            contacts.StopSharingForEmail("ann@example.org");
            Assert.Equal(new[] { ("ann@example.org", InvitationStatus.NotInvited) }, contacts.GetInvitationSources(null));
            Assert.Equal(1, db.DbContactDetailManager.ObjectsCount);
        }

        [Fact]
        public void SearchServiceHints()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db);
            ISearcheServiceHint hints = Managers(db).DbFamilySearchHintManager;
            hints.AcceptMatchForPerson("M1", person.ID);
            hints.IgnoreMatchForPerson("M2", person.ID);
            Managers(db).DbFindMyPastHintManager.AcceptMatchForPerson("M3", person.ID);

            db = Open();
            hints = Managers(db).DbFamilySearchHintManager;
            Assert.Equal(SearchServiceMatchStatusType.Accepted, hints.StatusForMatch("M1", person.ID));
            Assert.Equal(new[] { "M2" }, hints.GetIgnoreListForPerson(person.ID));
            Assert.Equal(new[] { "M1", "M2" }, hints.GetAllMatchesForPerson(person.ID).OrderBy(m => m));
            Assert.True(db.DbPersonManager.Get(person.ID).Remove());
            Assert.Empty(hints.GetAllMatchesForPerson(person.ID));
        }

        [Fact]
        public void ResearchWorkspaceNodesAndTheirMedia()
        {
            IVelbelioDatabaseNext db = Open();
            IDbAWNode root = db.DbAwNodeManager.CreateAWNode(null, 0L, DbAWNodeObjectType.Text, 2, "root");
            db.DbAwNodeManager.CreateAWNode(root, 0L, DbAWNodeObjectType.Text, 0, "a");
            db.DbAwNodeManager.CreateAWNode(root, 0L, DbAWNodeObjectType.Text, 0, "b");
            db.DbAwNodeMediaManager.CreateAWNodeMedia(root.ID, "scan.jpg");

            db = Open();
            root = db.DbAwNodeManager.GetNode(root.ID);
            Assert.Equal(2, db.DbAwNodeManager.GetChildrenNodes(root).Count);
            Assert.Single(db.DbAwNodeMediaManager.GetNodeMedia(root.ID));
        }

        [Fact]
        public void DnaMatchesAndWatermarksThroughTheManagerList()
        {
            IVelbelioDatabaseNext db = Open();
            var watermarks = (IDbWatermarkManager)Managers(db).ManagerByID(NextDbUtil.TableID.Watermark);
            var matches = (IDbDnaMatchManager)Managers(db).ManagerByID(NextDbUtil.TableID.DnaMatch);
            watermarks.InsertDataObject(new Dictionary<string, object> { { "Name", watermarks.DefaultWatermarkName }, { "Options", "{}" } });
            matches.InsertDataObject(new Dictionary<string, object> { { "DnaFactID", 9L }, { "MatchKitID", "K1" }, { "Centimorgans", 42.5 } });

            db = Open();
            watermarks = (IDbWatermarkManager)Managers(db).ManagerByID(NextDbUtil.TableID.Watermark);
            Assert.Single(((IDbDnaMatchManager)Managers(db).DbManagersList[(int)NextDbUtil.TableID.DnaMatch]).GetDnaMatches(9));
            Assert.Equal(1, watermarks.ObjectsCount);
            watermarks.DeleteWatermark(watermarks.DefaultWatermarkName);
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
            IVelbelioDatabaseNext db = Open();
            DateTime now = DateTime.UtcNow;
            db.DbStickyNoteManager.CreateStickyNote(5, null, "a", "", "x@y", "", null, null, false, now, now);
            db.DbStickyNoteManager.CreateStickyNote(7, null, "b", "", "x@y", "", null, null, true, now, now);
            db.DbStickyNoteManager.CreateStickyNote(0, null, "c", "", "x@y", "", null, null, false, now, now);
            IDbStickyNote archived = db.DbStickyNoteManager.CreateStickyNote(6, null, "d", "", "x@y", "", null, null, false, now, now);
            archived.ProcessingStatus = ProcessingStatus.Completed;
            archived.Save();
            Assert.Equal(expected, db.DbStickyNoteManager.GetStickyNotePersonIDs(includeArchived, includeUnassigned));
        }

        [Theory]
        [InlineData("Research", false, "research note")]
        [InlineData("Research", true, "plain note")]
        [InlineData("Other", false, null)]
        [InlineData("Other", true, "plain note")]
        public void FirstNoteWithCategoryTakesTheOldestAndEmptyOnlyWhenAsked(string category, bool alsoEmpty, string expected)
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db);
            IDbNote plain = db.DbNoteManager.CreateNote(person);
            plain.Text = "plain note";
            plain.Save();
            IDbNote research = db.DbNoteManager.CreateNote(person, "Research");
            research.Text = "research note";
            research.Save();
            Assert.Equal(expected, db.DbNoteManager.GetFirstNoteWithCategory(person, category, alsoEmpty)?.Text);
        }

        [Theory]
        [InlineData("p. 12", "Census", null, true)]
        [InlineData("p. 13", "Census", null, false)]
        [InlineData("p. 12", "Other", null, false)]
        [InlineData("p. 12", null, "https://example.org/c", true)]
        [InlineData("p. 12", null, "https://example.org/x", false)]
        public void FindCitationMatchesPageMasterSourceAndUrl(string page, string masterTitle, string url, bool found)
        {
            IVelbelioDatabaseNext db = Open();
            IDbMasterSource census = db.DbMasterSourceManager.CreateMasterSource("Census");
            IDbSource citation = db.DbCitationManager.CreateSource();
            citation.MasterSourceID = census.ID;
            citation.PageNumber = "p. 12";
            citation.Save();
            IDbWebLink link = db.DbWebLinkManager.CreateWebLink(citation);
            link.Url = "https://example.org/c";
            link.Save();
            int? masterId = masterTitle == null ? census.ID : (int?)null;
            Assert.Equal(found ? citation.ID : -1, db.DbCitationManager.FindCitation(null, "", page, url, masterTitle, null, masterId, null));
        }

        [Fact]
        public void PreparedCitationListIsOrderedByTextAndSearchable()
        {
            IVelbelioDatabaseNext db = Open();
            var list = db.DbCitationManager.CreatePrepareCitationSortedList(new Dictionary<int, string> { { 7, "census, p. 12" }, { 3, "Birth register" }, { 9, "Census 1900" } }).Result;
            Assert.Equal(new[] { 3, 9, 7 }, list.GetOrderedIDs());
            Assert.Equal((1, 2, -1, "census, p. 12"), (list.FindFirstIndex("CENSUS"), list.FindNextIndex("census", 1), list.FindPrevIndex("census", 1), list[2]));
        }

        #endregion
    }
}
