using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared.Commands;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The database-wide jobs (sync changes, export, backup, copies, import), each through the library's start.</summary>
    public class SyncAndExportTests : IDisposable
    {
        private readonly string _file = Temp("tree");
        private readonly List<string> _others = new List<string>();

        public void Dispose()
        {
            foreach (string file in _others.Concat(new[] { _file }))
            {
                File.Delete(file);
            }
        }

        private static string Temp(string kind)
        {
            return Path.Combine(Path.GetTempPath(), kind + "-" + Guid.NewGuid().ToString("N") + ".db");
        }

        private string Other(string kind)
        {
            string file = Temp(kind);
            _others.Add(file);
            return file;
        }

        /// <summary>The host's start: config "data" section, factory for the file, storage, database.</summary>
        private static IVelbelioDatabaseNext Open(string file)
        {
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(file);
            return factory.CreateDataProvider(factory.CreateStorageProvider(file), true);
        }

        private static IDbPerson AddPerson(IVelbelioDatabaseNext db, string given, string surname)
        {
            IDbPerson person = db.DbPersonManager.CreatePerson(0, Guid.Empty);
            IDbFact name = person.CreateFact(0, FactTypeData.Name);
            name.Text = PersonName.Encode(given, surname, null);
            name.Save();
            person.SetFactPreferred(name);
            return person;
        }

        private static void Rename(IVelbelioDatabaseNext db, IDbPerson person, string given)
        {
            IDbFact name = db.DbFactManager.GetAllFactsOfType(FactTypeData.Name).First(f => f.LinkId == person.ID);
            name.Text = PersonName.Encode(given, "Smith", null);
            name.Save();
            person.Save();
        }

        private static string[] Names(IVelbelioDatabaseNext db)
        {
            return db.DbPersonManager.GetAll().Select(p => p.ID + " " + p.FullName).OrderBy(s => s).ToArray();
        }

        #region Jobs

        [Fact]
        public void ChangesBetweenTwoSyncVersions()
        {
            IVelbelioDatabaseNext db = Open(_file);
            IDbPerson edited = AddPerson(db, "John", "Smith");
            IDbRepository repository = db.DbRepositoryManager.CreateRepository("Archive");
            long v0 = db.GetLatestVersion();
            ((IDbManagersProvider)db).SyncVersionManager.Version = v0 + 1;

            IDbPerson added = AddPerson(db, "Ann", "Smith");
            Rename(db, edited, "Jack");
            Assert.True(repository.Remove());
            ((IDbManagersProvider)db).DbSettingsManager.HomePerson = added.ID;
            db.Close();

            db = Open(_file);
            long v1 = db.GetLatestVersion();

            var changes = db.GetChanges(v0, v1).Select(c => (c.ItemID, c.ItemType.Name, c.Operation)).ToList();
            Assert.Equal(v0 + 1, v1);
            Assert.Contains((added.ID, nameof(IDbPerson), DataOperation.Add), changes);
            Assert.Contains((edited.ID, nameof(IDbPerson), DataOperation.Update), changes);
            Assert.Contains(changes, c => c.ItemID == repository.ID && c.Operation == DataOperation.Delete);
            Assert.Contains((added.ID, nameof(IDbSetting), DataOperation.Update), changes);
            db.Close();
        }

        [Fact]
        public void HasChangedSinceATime()
        {
            IVelbelioDatabaseNext db = Open(_file);
            IDbPerson person = AddPerson(db, "John", "Smith");
            DateTime before = DateTime.UtcNow.AddSeconds(-1);
            Rename(db, person, "Jack");
            db.Close();

            db = Open(_file);
            Assert.True(db.HasChanged(before));
            Assert.False(db.HasChanged(DateTime.UtcNow.AddSeconds(1)));
            db.Close();
        }

        [Fact]
        public void ExportXmlWritesEachTableGroupWithItsRows()
        {
            IVelbelioDatabaseNext db = Open(_file);
            AddPerson(db, "John", "Smith");
            AddPerson(db, "Mary", "Jones");
            Assert.True(AddPerson(db, "Ann", "Smith").Remove());
            string xml = Other("export");
            Assert.True(db.ExportXml(xml));
            db.Close();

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
            IVelbelioDatabaseNext db = Open(_file);
            AddPerson(db, "John", "Smith");
            AddPerson(db, "Mary", "Jones");
            string backup = Other("backup");
            var progress = new List<int>();
            IVelbelioFileDatabase copy = db.FullBackupTo(backup, p => { progress.Add(p); return false; });
            Assert.True(copy.IsOpen);
            copy.Close();
            string[] names = Names(db);
            db.Close();

            Assert.Equal(100, progress.Last());
            db = Open(backup);
            Assert.Equal(names, Names(db));
            db.Close();
        }

        [Fact]
        public void SyncCopyReopens()
        {
            IVelbelioDatabaseNext db = Open(_file);
            AddPerson(db, "John", "Smith");
            string copy = Other("sync");
            db.CopySyncDbTo(copy);
            db.Close();

            db = Open(copy);
            Assert.Equal(new[] { "1 John Smith" }, Names(db));
            db.Close();
        }

        [Fact]
        public void CancelledImportLeavesNoTrace()
        {
            IVelbelioDatabaseNext db = Open(_file);
            AddPerson(db, "John", "Smith");
            db.Importing = true;
            IDbPerson imported = AddPerson(db, "Ann", "Import");
            db.CancelImport();
            Assert.False(db.Importing);
            Assert.Null(db.DbPersonManager.Get(imported.ID));
            db.Close();

            db = Open(_file);
            Assert.Equal(new[] { "1 John Smith" }, Names(db));
            Assert.Equal(1, db.DbFactManager.GetAllFactsOfType(FactTypeData.Name).Count);
            db.Close();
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
            IVelbelioDatabaseNext db = Open(_file);
            IDbPerson first = AddPerson(db, "John", "Smith");
            ((IDbManagersProvider)db).SyncVersionManager.Version = 2;
            AddPerson(db, "Ann", "Smith");
            Rename(db, first, "Jack");

            var people = db.GetChanges(begin, end).Where(c => c.ItemType == typeof(IDbPerson)).ToList();
            Assert.Equal(adds, people.Count(c => c.Operation == DataOperation.Add));
            Assert.Equal(updates, people.Count(c => c.Operation == DataOperation.Update));
            db.Close();
        }

        [Fact]
        public void DeletesCarryTheCurrentSyncVersionAndDateUntilUndone()
        {
            IVelbelioDatabaseNext db = Open(_file);
            IDbPerson person = AddPerson(db, "John", "Smith");
            var managers = (IDbManagersProvider)db;
            managers.SyncVersionManager.Version = 5;
            var deleteDate = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            managers.DbDeletedManager.SetCustomDefaultDateTimeForDeleteDate(deleteDate);
            var undo = new CommandManager();
            using (new CommandBoundary("Delete person", undo))
            {
                Assert.True(person.Remove());
            }
            managers.DbDeletedManager.ResetCustomDefaultDateTimeForDeleteDate();

            Assert.Empty(managers.DbDeletedManager.GetDeletesBetweenSyncVersion(5, 9));
            Assert.Single(managers.DbDeletedManager.GetDeletesBetweenSyncVersion(4, 5));
            Assert.Single(managers.DbDeletedManager.GetDeletesBetweenDate(deleteDate, deleteDate));
            Assert.Equal("John Smith", managers.DbDeletedManager.GetTitleFromDeletedItem(person.ID.ToString(), NextDbUtil.TableID.Person));
            Assert.Equal(5, db.GetLatestVersion());

            undo.Undo();
            Assert.Equal("John Smith", db.DbPersonManager.Get(person.ID).FullName);
            Assert.Empty(managers.DbDeletedManager.GetDeletesBetweenSyncVersion(0, 9));
            db.Close();
        }

        /// <summary>While importing, saves raise no events (unless syncing); ending the import keeps its rows.</summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void ImportSuppressesSaveEvents(bool syncing, int events)
        {
            IVelbelioDatabaseNext db = Open(_file);
            int saved = 0;
            db.DbPersonManager.Saved += (s, e) => saved++;
            db.Importing = true;
            db.Syncing = syncing;
            db.DbPersonManager.CreatePerson(0, Guid.Empty);
            Assert.Equal(events, saved);
            db.Importing = false;
            db.Syncing = false;
            db.DbPersonManager.CreatePerson(0, Guid.Empty);
            Assert.Equal(events + 1, saved);
            db.Close();

            db = Open(_file);
            Assert.Equal(2, db.DbPersonManager.PersonCount);
            db.Close();
        }

        [Fact]
        public void SortedPeopleKeepTheirOrderWithProgress()
        {
            IVelbelioDatabaseNext db = Open(_file);
            int first = AddPerson(db, "John", "Smith").ID;
            int second = AddPerson(db, "Ann", "Smith").ID;
            var progress = new List<int>();
            db.SaveSortedPeople(new PersonID[] { second, first }, (s, e) => progress.Add(e.ProgressPercentage), null);
            db.Close();

            db = Open(_file);
            Assert.Equal(new[] { 50, 100 }, progress);
            Assert.Equal(new[] { 2L, 1L }, new[] { first, second }.Select(id => Convert.ToInt64(
                ((NextDbRecord)db.DbPersonManager.Get(id)).GetData<object>(NextDbPersonMetaData.ColumnSequence))));
            db.Close();
        }

        [Fact]
        public void CancelledBackupLeavesNoFile()
        {
            IVelbelioDatabaseNext db = Open(_file);
            string backup = Other("backup");
            Assert.Null(db.FullBackupTo(backup, p => true));
            Assert.False(File.Exists(backup));
            db.Close();
        }

        [Fact]
        public void SuspendedUpdatesKeepTheLatestVersionUntilResumed()
        {
            IVelbelioDatabaseNext db = Open(_file);
            AddPerson(db, "John", "Smith");
            Assert.Equal(1, db.GetLatestVersion());
            db.SuspendUpdateOperations();
            ((IDbManagersProvider)db).SyncVersionManager.Version = 7;
            AddPerson(db, "Ann", "Smith");
            Assert.Equal(1, db.GetLatestVersion());
            db.ResumeUpdateOperations();
            Assert.Equal(7, db.GetLatestVersion());
            db.Close();
        }

        [Fact]
        public void LoggingWritesStatementsUntilStopped()
        {
            IVelbelioDatabaseNext db = Open(_file);
            var log = new Log();
            db.StartLogging(log, "test");
            AddPerson(db, "John", "Smith");
            db.StopLogging("done");
            int lines = log.Lines.Count;
            AddPerson(db, "Ann", "Smith");
            Assert.Equal(lines, log.Lines.Count);
            Assert.Contains(log.Lines, l => l.StartsWith("INSERT INTO \"Person\"", StringComparison.Ordinal));
            db.Close();
        }

        [Fact]
        public void WalModeLastsUntilDisposedAndCleaningKeepsPeople()
        {
            IVelbelioDatabaseNext db = Open(_file);
            using (db.EnableWalMode())
            {
                AddPerson(db, "John", "Smith");
                Assert.True(File.Exists(_file + "-wal"));
                db.SaveAllChanges();
            }
            Assert.False(File.Exists(_file + "-wal"));
            db.CleanDatabase();
            ((VelbelioNextDatabaseManagerBase)db).ForceCleanup();
            Assert.Equal(new[] { "1 John Smith" }, Names(db));
            db.Close();
        }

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
