/*
 * Exercises database-wide operations on a tree opened through TestTree. It covers change sets
 * between sync versions, the time-based change check, XML export of a closed file, full backups
 * and sync copies, and cancelled imports. It also covers delete records, save events during
 * import, person sort order, suspended updates, statement logging, WAL mode with cleanup, and a
 * caller-supplied sync manager. Most tests build a small tree with AddPerson and set the sync
 * version through the IDbManagersProvider cast before the changes they want stamped. Many call
 * Reopen so the assertions read what the file holds. Extra files a test makes are listed in
 * _others and deleted after the base class has closed and deleted the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The database-wide jobs (sync changes, export, backup, copies, import), each through the library's start.</summary>
    public class SyncAndExportTests : TestTree
    {
        /// <summary>
        /// Paths from Other (export, backup, sync copy) that Dispose deletes; TreeFile itself is
        /// handled by the base class.
        /// </summary>
        private readonly List<string> _others = new List<string>();

        /// <summary>
        /// The base disposal runs first, so the tree is closed before the extra files are deleted.
        /// File.Delete does nothing for a path that was never written, such as the backup of a
        /// cancelled run.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (string file in _others)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Gives a fresh temp path of the given kind and registers it for deletion; no file is
        /// created here.
        /// </summary>
        private string Other(string kind)
        {
            string file = NewFile(kind);
            _others.Add(file);
            return file;
        }

        /// <summary>
        /// Rewrites the first Name fact linked to the person, keeping the surname Smith, then saves
        /// the fact and the person. First throws if the person has no name fact, so the person must
        /// come from AddPerson.
        /// </summary>
        private void Rename(IDbPerson person, string given)
        {
            IDbFact name = Db.DbFactManager.GetAllFactsOfType(FactTypeData.Name).First(f => f.LinkId == person.ID);
            name.Text = PersonName.Encode(given, "Smith", null);
            name.Save();
            person.Save();
        }

        /// <summary>
        /// Sorted "ID FullName" strings of every person, so two databases compare equal regardless
        /// of the order GetAll returns.
        /// </summary>
        private static string[] Names(IVelbelioDatabaseNext db)
        {
            return db.DbPersonManager.GetAll().Select(p => p.ID + " " + p.FullName).OrderBy(s => s).ToArray();
        }

        #region Jobs

        /// <summary>
        /// v0 is read before the version is bumped, so every edit below is stamped v0 + 1 and lies
        /// in the window (v0, v1]. The window holds Ann's add, the rename as an update, the
        /// repository's delete and the home-person setting. The media-only query returns just the
        /// new folder.
        /// </summary>
        [Fact]
        public void ChangesBetweenTwoSyncVersions()
        {
            IDbPerson edited = AddPerson("John", "Smith");
            IDbRepository repository = Db.DbRepositoryManager.CreateRepository("Archive");
            long v0 = Db.GetLatestVersion();
            ((IDbManagersProvider)Db).SyncVersionManager.Version = v0 + 1;

            IDbPerson added = AddPerson("Ann", "Smith");
            IDbMediaFile folder = Db.DbMediaFileManager.CreateMediaFolder("Photos");
            Rename(edited, "Jack");
            Assert.True(repository.Remove());
            ((IDbManagersProvider)Db).DbSettingsManager.HomePerson = added.ID;

            // Reopening makes the version and the change list come from the file rather than from
            // the open instance.
            Reopen();
            long v1 = Db.GetLatestVersion();

            var changes = Db.GetChanges(v0, v1).Select(c => (c.ItemID, c.ItemType.Name, c.Operation)).ToList();
            Assert.Equal(v0 + 1, v1);
            Assert.Contains((added.ID, nameof(IDbPerson), DataOperation.Add), changes);
            Assert.Contains((edited.ID, nameof(IDbPerson), DataOperation.Update), changes);
            Assert.Contains(changes, c => c.ItemID == repository.ID && c.Operation == DataOperation.Delete);
            Assert.Contains((added.ID, nameof(IDbSetting), DataOperation.Update), changes);
            Assert.Equal(new[] { (folder.ID, DataOperation.Add) }, Db.GetChangesInMediaOnly(v0, v1).Select(c => (c.ItemID, c.Operation)));
        }

        /// <summary>
        /// The cutoff is taken a second before the rename, so the edit falls after it; a cutoff a
        /// second in the future must report no change.
        /// </summary>
        [Fact]
        public void HasChangedSinceATime()
        {
            IDbPerson person = AddPerson("John", "Smith");
            DateTime before = DateTime.UtcNow.AddSeconds(-1);
            Rename(person, "Jack");

            Reopen();
            Assert.True(Db.HasChanged(before));
            Assert.False(Db.HasChanged(DateTime.UtcNow.AddSeconds(1)));
        }

        /// <summary>
        /// Of three people, one is removed, so the export shows two rows under people and two name
        /// facts under facts. It also shows one row under deleted and none under facttypes.
        /// </summary>
        [Fact]
        public void ExportXmlOfAClosedTreeFileWritesEachTableGroupWithItsRows()
        {
            AddPerson("John", "Smith");
            AddPerson("Mary", "Jones");
            Assert.True(AddPerson("Ann", "Smith").Remove());
            // The tree is closed before a fresh export provider from the file's factory works on
            // the file.
            Db.Close();
            string xml = Other("export");
            Assert.True(DbProviderFactory.GetFactoryForFile(TreeFile).CreateDataExportProvider(TreeFile).ExportXml(xml));

            Assert.Contains("John", File.ReadAllText(xml));
            var doc = new XmlDocument();
            doc.Load(xml);
            XmlElement root = doc.DocumentElement;
            Assert.Equal(2, root["people"].ChildNodes.Count);
            Assert.Equal(2, root["facts"].ChildNodes.Count);
            Assert.Equal(1, root["deleted"].ChildNodes.Count);
            Assert.Equal(0, root["facttypes"].ChildNodes.Count);
        }

        [Fact]
        public void BackupHasTheSamePeopleAndReopens()
        {
            AddPerson("John", "Smith");
            AddPerson("Mary", "Jones");
            string backup = Other("backup");
            var progress = new List<int>();
            // The callback records each percentage and returns false to let the backup go on;
            // returning true cancels it, as CancelledBackupLeavesNoFile shows.
            IVelbelioFileDatabase copy = Db.FullBackupTo(backup, p => { progress.Add(p); return false; });
            Assert.True(copy.IsOpen);
            copy.Close();
            // Names are read from the source before it closes, to compare with the reopened
            // backup.
            string[] names = Names(Db);
            Db.Close();

            // The last reported percentage is 100 once the backup has finished.
            Assert.Equal(100, progress.Last());
            IVelbelioDatabaseNext reopened = Open(backup);
            Assert.Equal(names, Names(reopened));
            reopened.Close();
        }

        /// <summary>
        /// The copy from CopySyncDbTo opens as a tree of its own holding the single person with ID
        /// 1.
        /// </summary>
        [Fact]
        public void SyncCopyReopens()
        {
            AddPerson("John", "Smith");
            string copy = Other("sync");
            Db.CopySyncDbTo(copy);
            Db.Close();

            IVelbelioDatabaseNext reopened = Open(copy);
            Assert.Equal(new[] { "1 John Smith" }, Names(reopened));
            reopened.Close();
        }

        /// <summary>
        /// Rows created while Importing is true are dropped by CancelImport, which also clears the
        /// flag. After reopening, only John and his one name fact remain.
        /// </summary>
        [Fact]
        public void CancelledImportLeavesNoTrace()
        {
            AddPerson("John", "Smith");
            Db.Importing = true;
            IDbPerson imported = AddPerson("Ann", "Import");
            Db.CancelImport();
            Assert.False(Db.Importing);
            Assert.Null(Db.DbPersonManager.Get(imported.ID));

            Reopen();
            Assert.Equal(new[] { "1 John Smith" }, Names(Db));
            Assert.Equal(1, Db.DbFactManager.GetAllFactsOfType(FactTypeData.Name).Count);
        }

        #endregion

        #region Rules

        /// <summary>Windows (begin, end]: every row of a window that starts at 0 counts as created; an empty window reports nothing.</summary>
        [Theory]
        [InlineData(0, 2, 2, 0)]
        [InlineData(1, 2, 1, 1)]
        [InlineData(2, 2, 0, 0)]
        public void SyncWindowsSplitAddsFromUpdates(long begin, long end, int adds, int updates)
        {
            // John is stamped with the starting version 1 (see
            // SuspendedUpdatesKeepTheLatestVersionUntilResumed), and setting Version to 2 stamps
            // Ann's add and John's rename. Trace: (0,2] counts both people as adds, giving 2 and
            // 0. (1,2] has Ann as an add and John as an update, giving 1 and 1. (2,2] is empty.
            IDbPerson first = AddPerson("John", "Smith");
            ((IDbManagersProvider)Db).SyncVersionManager.Version = 2;
            AddPerson("Ann", "Smith");
            Rename(first, "Jack");

            var people = Db.GetChanges(begin, end).Where(c => c.ItemType == typeof(IDbPerson)).ToList();
            Assert.Equal(adds, people.Count(c => c.Operation == DataOperation.Add));
            Assert.Equal(updates, people.Count(c => c.Operation == DataOperation.Update));
        }

        /// <summary>
        /// Version 5 and a fixed delete date are set before the removal so its delete record
        /// carries both; the custom date is reset afterwards.
        /// </summary>
        [Fact]
        public void DeletesCarryTheCurrentSyncVersionAndDateUntilUndone()
        {
            IDbPerson person = AddPerson("John", "Smith");
            var managers = (IDbManagersProvider)Db;
            managers.SyncVersionManager.Version = 5;
            var deleteDate = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            managers.DbDeletedManager.SetCustomDefaultDateTimeForDeleteDate(deleteDate);
            var undo = new CommandManager();
            // The removal runs inside a boundary so that undo has an entry to reverse.
            using (new CommandBoundary("Delete person", undo))
            {
                Assert.True(person.Remove());
            }
            managers.DbDeletedManager.ResetCustomDefaultDateTimeForDeleteDate();

            // (5,9] misses the record stamped 5 while (4,5] holds it, so the lower bound is
            // exclusive and the upper inclusive. A date range whose two ends are equal still finds
            // the delete.
            Assert.Empty(managers.DbDeletedManager.GetDeletesBetweenSyncVersion(5, 9));
            Assert.Single(managers.DbDeletedManager.GetDeletesBetweenSyncVersion(4, 5));
            Assert.Single(managers.DbDeletedManager.GetDeletesBetweenDate(deleteDate, deleteDate));
            Assert.Equal("John Smith", managers.DbDeletedManager.GetTitleFromDeletedItem(person.ID.ToString(), NextDbUtil.TableID.Person));
            Assert.Equal(5, Db.GetLatestVersion());

            // Undo brings the person back and also drops its delete record, so even the window
            // (0,9] is empty.
            undo.Undo();
            Assert.Equal("John Smith", Db.DbPersonManager.Get(person.ID).FullName);
            Assert.Empty(managers.DbDeletedManager.GetDeletesBetweenSyncVersion(0, 9));
        }

        /// <summary>While importing, saves raise no events (unless syncing); ending the import keeps its rows.</summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void ImportSuppressesSaveEvents(bool syncing, int events)
        {
            // Counts Saved events of the person manager. With Importing alone, the first create
            // raises none; with Syncing also true, it raises one. After both flags are cleared,
            // the second create raises one more, and both people survive reopening.
            int saved = 0;
            Db.DbPersonManager.Saved += (s, e) => saved++;
            Db.Importing = true;
            Db.Syncing = syncing;
            Db.DbPersonManager.CreatePerson(0, Guid.Empty);
            Assert.Equal(events, saved);
            Db.Importing = false;
            Db.Syncing = false;
            Db.DbPersonManager.CreatePerson(0, Guid.Empty);
            Assert.Equal(events + 1, saved);

            Reopen();
            Assert.Equal(2, Db.DbPersonManager.PersonCount);
        }

        [Fact]
        public void SortedPeopleKeepTheirOrderWithProgress()
        {
            // The sorted order is second then first, and progress is reported per person, so two
            // people give 50 then 100. After reopening, the sequence column holds 2 for first and
            // 1 for second.
            int first = AddPerson("John", "Smith").ID;
            int second = AddPerson("Ann", "Smith").ID;
            var progress = new List<int>();
            Db.SaveSortedPeople(new PersonID[] { second, first }, (s, e) => progress.Add(e.ProgressPercentage), null);

            Reopen();
            Assert.Equal(new[] { 50, 100 }, progress);
            Assert.Equal(new[] { 2L, 1L }, new[] { first, second }.Select(id => Convert.ToInt64(
                ((NextDbRecord)Db.DbPersonManager.Get(id)).GetData<object>(NextDbPersonMetaData.ColumnSequence))));
        }

        [Fact]
        public void CancelledBackupLeavesNoFile()
        {
            string backup = Other("backup");
            // A callback that returns true cancels the backup; FullBackupTo then returns null and
            // writes no file.
            Assert.Null(Db.FullBackupTo(backup, p => true));
            Assert.False(File.Exists(backup));
        }

        [Fact]
        public void SuspendedUpdatesKeepTheLatestVersionUntilResumed()
        {
            // After one add, the latest version is 1. While updates are suspended, raising the
            // version to 7 and adding Ann leave it at 1; resuming lets 7 through.
            AddPerson("John", "Smith");
            Assert.Equal(1, Db.GetLatestVersion());
            Db.SuspendUpdateOperations();
            ((IDbManagersProvider)Db).SyncVersionManager.Version = 7;
            AddPerson("Ann", "Smith");
            Assert.Equal(1, Db.GetLatestVersion());
            Db.ResumeUpdateOperations();
            Assert.Equal(7, Db.GetLatestVersion());
        }

        [Fact]
        public void LoggingWritesStatementsUntilStopped()
        {
            // Log keeps every text the database writes. The count taken after StopLogging must not
            // grow with Ann's add, and the logged lines include an INSERT into the Person table.
            var log = new Log();
            Db.StartLogging(log, "test");
            AddPerson("John", "Smith");
            Db.StopLogging("done");
            int lines = log.Lines.Count;
            AddPerson("Ann", "Smith");
            Assert.Equal(lines, log.Lines.Count);
            Assert.Contains(log.Lines, l => l.StartsWith("INSERT INTO \"Person\"", StringComparison.Ordinal));
        }

        [Fact]
        public void WalModeLastsUntilDisposedAndCleaningDropsUndoDataButKeepsPeople()
        {
            // While the WAL scope is open, a "-wal" file sits beside the tree; disposing the scope
            // removes it.
            using (Db.EnableWalMode())
            {
                AddPerson("John", "Smith");
                Assert.True(File.Exists(TreeFile + "-wal"));
                Db.SaveAllChanges();
            }
            Assert.False(File.Exists(TreeFile + "-wal"));
            // Removing Ann inside a boundary leaves undo data for her, which CleanDatabase drops.
            // After ForceCleanup, John is still the only person.
            IDbPerson removed = AddPerson("Ann", "Smith");
            using (new CommandBoundary("Delete person", new CommandManager()))
            {
                Assert.True(removed.Remove());
            }
            Assert.NotNull(Db.DbUndoManager.ReadUndoDataObject((long)NextDbUtil.TableID.Person, removed.ID, false));
            Db.CleanDatabase();
            Assert.Null(Db.DbUndoManager.ReadUndoDataObject((long)NextDbUtil.TableID.Person, removed.ID, false));
            ((VelbelioNextDatabaseManagerBase)Db).ForceCleanup();
            Assert.Equal(new[] { "1 John Smith" }, Names(Db));
        }

        /// <summary>The caller's sync manager gets the database's exception notifyee: unavailable artifact data is reported there and answered with defaults.</summary>
        [Fact]
        public void CustomSyncManagerReportsUnavailableDataToTheNotifyee()
        {
            // The notifyee is set before the custom sync manager is built on UnavailableSync,
            // whose calls throw. The manager answers false and null, and the notifyee counts two
            // DataIsNotAvailableException reports.
            var managers = (IDbManagersProvider)Db;
            var errors = new Notifyee();
            managers.SetExceptionNotifyee(errors);
            managers.SetCustomSyncManager(new DbSyncManager(Db, new UnavailableSync()));

            Assert.False(managers.DbSyncManager.IsMediaPresentInArtifactMap(1));
            Assert.Null(managers.DbSyncManager.GetArtifactAmtIdByVelbelioId(1));
            Assert.Equal(2, errors.Count);
        }

        /// <summary>An artifact map whose data is not available.</summary>
        private sealed class UnavailableSync : ISyncProvider
        {
            /// <summary>
            /// Reports its data as unavailable; each method below throws
            /// DataIsNotAvailableException.
            /// </summary>
            public bool IsSyncDataAvailable => false;

            public bool IsMediaPresentInArtifactMap(int velbelioId) => throw new DataIsNotAvailableException("offline");

            public bool ChangeVelbelioIdInArtifactMap(int currentVelbelioId, int newVelbelioId) => throw new DataIsNotAvailableException("offline");

            public string GetArtifactAmtIdByVelbelioId(int velbelioId) => throw new DataIsNotAvailableException("offline");

            public void RemoveAllReferencesFromArtifactRef(string amtId) => throw new DataIsNotAvailableException("offline");
        }

        /// <summary>
        /// Keeps each written text as one line, in the order written.
        /// </summary>
        private sealed class Log : ILogStream
        {
            public List<string> Lines { get; } = new List<string>();

            public void Write(string text)
            {
                Lines.Add(text);
            }
        }

        #endregion
    }
}
