/*
 * Checks the SQLite storage beneath the tree: creating, closing and reopening a file, the schema
 * its metadata describes, file analysis, read-only access, compaction, saving and removing
 * records, transactions, link checks, cleaning and text escaping. Each fact works on the TestTree
 * file; some close Db and reach the file directly through DbProviderFactory or a raw
 * SqliteConnection before reopening it. A private helper inserts a fact pointing at a person no
 * record carries, shared by the link-check and cleaning tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Transactions;
using Mono.Data.Sqlite;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.SQLiteImpl;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The jobs of the SQLite storage, each through the library's start on a temporary tree file.</summary>
    public class StorageTests : TestTree
    {
        [Fact]
        public void CreateAndReopenTree()
        {
            // Exceptions reported by the managers are collected here; the count is checked after
            // Close and a pause, so errors reported during that pause are counted too.
            var errors = new Notifyee();
            ((IDbManagersProvider)Db).SetExceptionNotifyee(errors);
            Assert.Equal((0, 0), (Db.DbChangeLogManager.MacroCommandCount, Db.DbDynamicFilterManager.GetAll().Count));
            int id = AddPerson("John", "Smith").ID;
            Db.Close();
            Assert.False(Db.IsOpen);
            Thread.Sleep(1500);
            Assert.Equal(0, errors.Count);

            // The factory is chosen from the file itself, and for this tree it must be the SQLite
            // one.
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(TreeFile);
            Assert.IsType<SQLiteDbProviderFactory>(factory);
            Assert.Equal(new FileDescriptor(8, 0), factory.GetFileDescriptor(TreeFile));
            Reopen();
            Assert.Equal("John Smith", Db.DbPersonManager.Get(id).FullName);
            // A new tree already carries the built-in fact types with their names.
            Assert.Equal("Name", Db.DbFactTypeManager.Get(FactTypeData.Name).Name);
        }

        [Fact]
        public void ANewTreeHasEveryMetadataTableAndIndex()
        {
            Db.Close();
            // Each table contributes its name plus "table.column" for every indexed column other
            // than ID; the query below yields names in the same form.
            var expected = NextDbUtil.DataObjects.Where(m => m != null).Select(m => m.Table).SelectMany(t => new[] { t.TableName }
                .Concat(t.Columns.Where(c => c.IndexType != IndexType.None && c.Name != "ID").Select(c => t.TableName + "." + c.Name)));
            var found = new HashSet<string>();
            using (var connection = new SqliteConnection("Data Source=" + TreeFile + ";Version=3;Read Only=True;"))
            {
                connection.Open();
                SqliteCommand query = connection.CreateCommand();
                // The left joins keep a row for a table without indexes, whose index column is
                // then null and yields "table." with nothing after it.
                query.CommandText = "SELECT m.name, i.name FROM sqlite_master m LEFT JOIN pragma_index_list(m.name) l LEFT JOIN pragma_index_info(l.name) i WHERE m.type = 'table'";
                using (SqliteDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        found.Add(reader.GetString(0));
                        found.Add(reader.GetString(0) + "." + (reader.IsDBNull(1) ? string.Empty : reader.GetString(1)));
                    }
                }
            }
            // Every expected name must be present; extra tables or indexes in the file are
            // allowed.
            Assert.Empty(expected.Except(found));
        }

        [Fact]
        public void AnalyzeAClosedTreeFile()
        {
            AddPerson("John", "Smith");
            Db.Close();

            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(TreeFile);
            // The analyzer succeeds on the existing tree and returns false, rather than throwing,
            // for a path that does not exist.
            Assert.True(factory.CreateAnalyzer(true).Analyze(TreeFile));
            Assert.False(factory.CreateAnalyzer(false).Analyze(TreeFile + ".missing"));
        }

        [Fact]
        public void ReadOnlyStorageReadsTheTreeAndWritesNothing()
        {
            int id = AddPerson("John", "Smith").ID;
            Db.Close();
            string text = TreeFile + ".txt";
            // A plain text file is written next to the tree so the factory can be checked against
            // a file that is not a tree.
            File.WriteAllText(text, "not a tree");

            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(TreeFile);
            IVelbelioFileDatabase storage = factory.CreateReadonlyFastStorageProvider(TreeFile);
            IVelbelioDatabaseNext readOnly = factory.CreateDataProvider(storage, true);
            try
            {
                Assert.Equal((true, true, TreeFile), (storage.IsOpen, storage.IsReadOnly, storage.FileName));
                Assert.Equal("John Smith", readOnly.DbPersonManager.Get(id).FullName);
                // Creating a person through the read-only provider returns null instead of
                // writing.
                Assert.Null(readOnly.DbPersonManager.CreatePerson(0, Guid.Empty));
            }
            finally
            {
                readOnly.Close();
                Assert.False(factory.CanOpen(text));
                Assert.Null(factory.GetFileDescriptor(text));
                File.Delete(text);
            }
            // One person after reopening shows the read-only provider added nothing.
            Assert.Equal(1, Reopen().DbPersonManager.PersonCount);
        }

        [Fact]
        public void EveryListedManagerReachesItsTable()
        {
            IDbManagersProvider managers = Db;
            // Reading a count from every non-null listed manager shows each one reaches its table.
            Assert.All(managers.DbManagersList.Where(m => m != null), m => Assert.True(m.ObjectsCount >= 0));
            Assert.True(Db.DbFactTypeManager.ObjectsCount > 0);
        }

        [Fact]
        public void CompactAndRepairKeepsTheTree()
        {
            int id = AddPerson("John", "Smith").ID;
            Assert.True(Db.CompactAndRepairDatabase());
            Assert.Equal("John Smith", Reopen().DbPersonManager.Get(id).FullName);
        }

        [Fact]
        public void InsertGetSaveAndRemoveARecord()
        {
            IDbPerson person = AddPerson("Ann", "Lee");
            IDbFact birth = person.CreateFact(0, FactTypeData.Birth);
            birth.Text = "at home";
            Assert.True(birth.Save());
            // Saving the same fact again right after a successful save returns false.
            Assert.False(Db.DbFactManager.SaveObject(birth));
            Reopen();

            birth = Db.DbFactManager.Get(birth.ID);
            // The new fact links to the person that created it and is not preferred by default.
            Assert.Equal(("at home", person.ID, false), (birth.Text, birth.LinkId, birth.IsPreferred));
            Assert.True(birth.Remove());
            Assert.Null(Db.DbFactManager.Get(birth.ID));
            Assert.Equal(1, Db.DbFactManager.GetFactCount(Db.DbPersonManager.Get(person.ID)));
        }

        [Fact]
        public void AnEditAfterTheCachedDataWasReleasedIsSaved()
        {
            IDbFact birth = AddFact(AddPerson("Ann", "Lee"), FactTypeData.Birth, text: "at home");
            // The edit is made after the fact's cached data was released, and reopening shows it
            // still reached the store.
            Db.DbFactManager.CleanCachedData(birth.ID);
            birth.Text = "in town";
            birth.Save();
            Assert.Equal("in town", Reopen().DbFactManager.Get(birth.ID).Text);
        }

        [Fact]
        public void RollbackUndoesTheWritesOfItsTransactionOnly()
        {
            using (var outer = Db.BeginTransaction())
            {
                Db.DbPersonManager.CreatePerson(0, Guid.Empty);
                using (var inner = Db.BeginTransaction())
                {
                    IDbPerson rolledBack = Db.DbPersonManager.CreatePerson(0, Guid.Empty);
                    inner.Rollback();
                    // The person created inside the rolled-back transaction can no longer be
                    // saved.
                    Assert.False(rolledBack.Save());
                }
                outer.Commit();
            }
            // This transaction is disposed without Commit, so its person is dropped; only the
            // outer transaction's person remains, giving one.
            using (Db.BeginTransaction())
            {
                Db.DbPersonManager.CreatePerson(0, Guid.Empty);
            }
            Assert.Equal(1, Reopen().DbPersonManager.PersonCount);
        }

        [Fact]
        public void TransactionScopeHelperRaisesTheMaximumTimeoutUntilDisposed()
        {
            TimeSpan before = TransactionManager.MaximumTimeout;
            // The maximum timeout is raised for the helper's lifetime and restored on dispose.
            using (new TransactionScopeHelper(TimeSpan.FromHours(2)))
            {
                Assert.Equal(TimeSpan.FromHours(2), TransactionManager.MaximumTimeout);
            }
            Assert.Equal(before, TransactionManager.MaximumTimeout);
        }

        [Fact]
        public void ACommitThatChecksLinksRefusesARecordPointingAtAMissingOne()
        {
            // The transaction is told to check links for the fact table, so the commit throws on
            // the orphan fact and nothing is stored.
            using (IDQTransaction transaction = Db.BeginTransaction(false, true, (int)NextDbUtil.TableID.Fact))
            {
                InsertFactOfAMissingPerson();
                Assert.Throws<DataIsNotAvailableException>(() => transaction.Commit());
            }
            Assert.Empty(Reopen().DbFactManager.GetAll());
        }

        [Fact]
        public void CleanDatabaseDropsRowsWhoseRecordIsGone()
        {
            IDbPerson person = AddPerson("Ann", "Lee");
            InsertFactOfAMissingPerson();
            // CleanDatabase drops the fact whose person is missing and keeps those linked to the
            // existing person.
            Db.CleanDatabase();
            Assert.Equal(new[] { person.ID }, Reopen().DbFactManager.GetAll().Select(f => f.LinkId));
        }

        [Fact]
        public void EscapedTextWithACharacterOutsideTheBasicPlaneIsRestored()
        {
            // The code point is above U+FFFF, so the string holds a surrogate pair that Escape and
            // Unescape must keep together.
            string text = "Ann " + char.ConvertFromUtf32(0x1F600) + " Lee";
            Assert.Equal(text, NextDbUtil.Unescape(NextDbUtil.Escape(text)));
        }

        private void InsertFactOfAMissingPerson()
        {
            // 999 serves as a person ID that no record in these tests carries, so the row points
            // at nothing.
            Db.DbFactManager.InsertDataObject(new Dictionary<string, object>
            {
                { "LinkID", 999 }, { "LinkTableID", (int)NextDbUtil.TableID.Person }, { "FactTypeID", FactTypeData.Birth }
            });
        }
    }
}
