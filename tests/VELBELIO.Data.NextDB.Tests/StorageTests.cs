using System;
using System.IO;
using System.Linq;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.SQLiteImpl;
using VELBELIO.Data.NextDB;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The jobs of the SQLite storage, each through the library's start on a temporary tree file.</summary>
    public class StorageTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>The host's start: config "data" section, factory for the file, storage, database.</summary>
        private IVelbelioDatabaseNext Open()
        {
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(_file);
            return factory.CreateDataProvider(factory.CreateStorageProvider(_file), true);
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

        [Fact]
        public void CreateAndReopenTree()
        {
            IVelbelioDatabaseNext db = Open();
            int id = AddPerson(db, "John", "Smith").ID;
            db.Close();
            Assert.False(db.IsOpen);

            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(_file);
            Assert.IsType<SQLiteDbProviderFactory>(factory);
            Assert.Equal(new FileDescriptor(8, 0), factory.GetFileDescriptor(_file));
            db = Open();
            IDbPerson person = db.DbPersonManager.Get(id);
            Assert.Equal("John Smith", person.FullName);
            Assert.Equal("Name", db.DbFactTypeManager.Get(FactTypeData.Name).Name);
            db.Close();
        }

        [Fact]
        public void AnalyzeAndExportAClosedTreeFile()
        {
            IVelbelioDatabaseNext db = Open();
            AddPerson(db, "John", "Smith");
            db.Close();
            string xml = _file + ".xml";

            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(_file);
            Assert.True(factory.CreateAnalyzer(true).Analyze(_file));
            Assert.False(factory.CreateAnalyzer(false).Analyze(xml));
            Assert.True(factory.CreateDataExportProvider(_file).ExportXml(xml));
            Assert.Contains("John", File.ReadAllText(xml));
            File.Delete(xml);
        }

        [Fact]
        public void InsertGetSaveAndRemoveARecord()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson person = AddPerson(db, "Ann", "Lee");
            IDbFact birth = person.CreateFact(0, FactTypeData.Birth);
            birth.Text = "at home";
            Assert.True(birth.Save());
            Assert.False(db.DbFactManager.SaveObject(birth));
            db.Close();

            db = Open();
            birth = db.DbFactManager.Get(birth.ID);
            Assert.Equal(("at home", person.ID, false), (birth.Text, birth.LinkId, birth.IsPreferred));
            Assert.True(birth.Remove());
            Assert.Null(db.DbFactManager.Get(birth.ID));
            Assert.Equal(1, db.DbFactManager.GetFactCount(db.DbPersonManager.Get(person.ID)));
            db.Close();
        }

        [Fact]
        public void RemovingAPersonRemovesWhatTheMetadataLinksToIt()
        {
            IVelbelioDatabaseNext db = Open();
            IDbPerson father = AddPerson(db, "John", "Smith");
            IDbPerson mother = AddPerson(db, "Mary", "Jones");
            IDbPerson child = AddPerson(db, "Ann", "Smith");
            IDbRelationship marriage = db.DbRelationshipManager.CreateRelationship(father, mother);
            child.CreateChildRelationship(marriage);

            Assert.True(father.Remove());
            db.Close();

            db = Open();
            Assert.Equal(new[] { mother.ID, child.ID }, db.DbPersonManager.GetAll().Select(p => p.ID).OrderBy(i => i));
            Assert.Equal(2, db.DbFactManager.GetAllFactsOfType(FactTypeData.Name).Count);
            Assert.Empty(db.DbRelationshipManager.GetAll());
            Assert.Empty(db.DbChildRelationshipManager.GetChildRelationships(db.DbPersonManager.Get(child.ID)));
            db.Close();
        }

        [Fact]
        public void RollbackUndoesTheWritesOfItsTransactionOnly()
        {
            IVelbelioDatabaseNext db = Open();
            using (var outer = db.BeginTransaction())
            {
                db.DbPersonManager.CreatePerson(0, Guid.Empty);
                using (var inner = db.BeginTransaction())
                {
                    IDbPerson rolledBack = db.DbPersonManager.CreatePerson(0, Guid.Empty);
                    inner.Rollback();
                    Assert.False(rolledBack.Save());
                }
                outer.Commit();
            }
            using (db.BeginTransaction())
            {
                db.DbPersonManager.CreatePerson(0, Guid.Empty);
            }
            db.Close();

            db = Open();
            Assert.Equal(1, db.DbPersonManager.PersonCount);
            db.Close();
        }
    }
}
