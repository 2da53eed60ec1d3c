using System;
using System.IO;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>
    /// A temporary tree file opened through the library's start (config "data" section, factory for the file, storage,
    /// database), with the people and couples the tests add; closed and deleted on dispose.
    /// </summary>
    public abstract class TestTree : IDisposable
    {
        protected TestTree(string file = null)
        {
            TreeFile = file ?? NewFile("tree");
            Db = Open(TreeFile);
        }

        public string TreeFile { get; }

        public IVelbelioDatabaseNext Db { get; private set; }

        public static string NewFile(string kind)
        {
            return Path.Combine(Path.GetTempPath(), kind + "-" + Guid.NewGuid().ToString("N") + ".db");
        }

        /// <summary>The host's start: factory for the file, its storage, the database on it.</summary>
        public static IVelbelioDatabaseNext Open(string file)
        {
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(file);
            return factory.CreateDataProvider(factory.CreateStorageProvider(file), true);
        }

        /// <summary>Closes the tree, if open, and opens its file again.</summary>
        public IVelbelioDatabaseNext Reopen()
        {
            if (Db.IsOpen)
            {
                Db.Close();
            }
            return Db = Open(TreeFile);
        }

        public IDbPerson AddPerson(string given, string surname)
        {
            IDbPerson person = Db.DbPersonManager.CreatePerson(0, Guid.Empty);
            AddFact(person, FactTypeData.Name, text: PersonName.Encode(given, surname, null));
            return person;
        }

        /// <summary>A saved fact of the person (date parsed, place made), preferred unless told otherwise.</summary>
        public IDbFact AddFact(IDbPerson person, int type, string date = null, string place = null, string text = null, bool preferred = true)
        {
            IDbFact fact = person.CreateFact(0, type);
            fact.Text = text;
            fact.Date = date == null ? null : ((Date)new DateAuthority().ParseDate(date)).EncodeDate();
            fact.Place = place == null ? null : Db.DbPlaceManager.CreatePlace(place);
            fact.Save();
            if (preferred)
            {
                person.SetFactPreferred(fact);
            }
            return fact;
        }

        /// <summary>A couple, preferred by both partners.</summary>
        public IDbRelationship Marry(IDbPerson husband, IDbPerson wife)
        {
            IDbRelationship couple = Db.DbRelationshipManager.CreateRelationship(husband, wife);
            husband.SetPreferredRelationship(couple, null);
            husband.Save();
            wife.SetPreferredRelationship(couple, null);
            wife.Save();
            return couple;
        }

        /// <summary>Counts the reports that data is not available.</summary>
        protected sealed class Notifyee : IExceptionNotifyee
        {
            public int Count { get; private set; }

            public void HandleException(Exception exception)
            {
                Count += exception is DataIsNotAvailableException ? 1 : 0;
            }
        }

        public virtual void Dispose()
        {
            if (Db.IsOpen)
            {
                Db.Close();
            }
            File.Delete(TreeFile);
        }
    }
}
