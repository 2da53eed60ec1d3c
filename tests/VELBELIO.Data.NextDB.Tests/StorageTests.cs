using System;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.SQLiteImpl;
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
            int id = AddPerson("John", "Smith").ID;
            Db.Close();
            Assert.False(Db.IsOpen);

            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(TreeFile);
            Assert.IsType<SQLiteDbProviderFactory>(factory);
            Assert.Equal(new FileDescriptor(8, 0), factory.GetFileDescriptor(TreeFile));
            Reopen();
            Assert.Equal("John Smith", Db.DbPersonManager.Get(id).FullName);
            Assert.Equal("Name", Db.DbFactTypeManager.Get(FactTypeData.Name).Name);
        }

        [Fact]
        public void AnalyzeAClosedTreeFile()
        {
            AddPerson("John", "Smith");
            Db.Close();

            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(TreeFile);
            Assert.True(factory.CreateAnalyzer(true).Analyze(TreeFile));
            Assert.False(factory.CreateAnalyzer(false).Analyze(TreeFile + ".missing"));
        }

        [Fact]
        public void InsertGetSaveAndRemoveARecord()
        {
            IDbPerson person = AddPerson("Ann", "Lee");
            IDbFact birth = person.CreateFact(0, FactTypeData.Birth);
            birth.Text = "at home";
            Assert.True(birth.Save());
            Assert.False(Db.DbFactManager.SaveObject(birth));
            Reopen();

            birth = Db.DbFactManager.Get(birth.ID);
            Assert.Equal(("at home", person.ID, false), (birth.Text, birth.LinkId, birth.IsPreferred));
            Assert.True(birth.Remove());
            Assert.Null(Db.DbFactManager.Get(birth.ID));
            Assert.Equal(1, Db.DbFactManager.GetFactCount(Db.DbPersonManager.Get(person.ID)));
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
                    Assert.False(rolledBack.Save());
                }
                outer.Commit();
            }
            using (Db.BeginTransaction())
            {
                Db.DbPersonManager.CreatePerson(0, Guid.Empty);
            }
            Assert.Equal(1, Reopen().DbPersonManager.PersonCount);
        }
    }
}
