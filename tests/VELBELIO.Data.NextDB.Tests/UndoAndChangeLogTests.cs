using System;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared.Commands;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The jobs of undo, redo, command boundaries and the change log, through the library's start.</summary>
    public class UndoAndChangeLogTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "undo-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly CommandManager _undo = new CommandManager();
        private readonly IVelbelioDatabaseNext _db;

        public UndoAndChangeLogTests()
        {
            CommandManager.Current = _undo;
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(_file);
            _db = factory.CreateDataProvider(factory.CreateStorageProvider(_file), true);
        }

        public void Dispose()
        {
            _db.Close();
            File.Delete(_file);
        }

        private IDbFact AddPerson(string given, string surname)
        {
            IDbPerson person = _db.DbPersonManager.CreatePerson(0, Guid.Empty);
            IDbFact name = person.CreateFact(0, FactTypeData.Name);
            name.Text = PersonName.Encode(given, surname, null);
            name.Save();
            person.SetFactPreferred(name);
            return name;
        }

        private void Rename(IDbFact name, string given, string title = "Rename")
        {
            using (new CommandBoundary(title, _undo))
            {
                name.Text = PersonName.Encode(given, "Smith", null);
                name.Save();
            }
        }

        private string NameOf(int personId)
        {
            return _db.DbPersonManager.Get(personId)?.FullName;
        }

        [Fact]
        public void UndoRestoresAnEditedNameAndRedoRepeatsIt()
        {
            IDbFact name = AddPerson("John", "Smith");
            Rename(name, "Jack");
            Assert.Equal("Jack Smith", NameOf(name.LinkId));

            Assert.True(_undo.Undo());
            Assert.Equal("John Smith", NameOf(name.LinkId));
            Assert.True(_undo.Redo());
            Assert.Equal("Jack Smith", NameOf(name.LinkId));
        }

        [Fact]
        public void UndoOfACreateRemovesTheRecordAndRedoBringsItBack()
        {
            IDbFact name;
            using (new CommandBoundary("Add person", _undo))
            {
                name = AddPerson("Ann", "Lee");
            }
            long macros = _db.DbChangeLogManager.MacroCommandCount;

            _undo.Undo();
            Assert.Null(_db.DbPersonManager.Get(name.LinkId));
            Assert.Equal(macros - 1, _db.DbChangeLogManager.MacroCommandCount);
            _undo.Redo();
            Assert.Equal("Ann Lee", NameOf(name.LinkId));
        }

        [Fact]
        public void UndoOfADeleteRestoresTheRecordWithItsLinks()
        {
            IDbPerson father = _db.DbPersonManager.Get(AddPerson("John", "Smith").LinkId);
            IDbPerson mother = _db.DbPersonManager.Get(AddPerson("Mary", "Jones").LinkId);
            int marriage = _db.DbRelationshipManager.CreateRelationship(father, mother).ID;
            using (new CommandBoundary("Delete person", _undo))
            {
                Assert.True(father.Remove());
            }
            Assert.Null(_db.DbRelationshipManager.Get(marriage));

            _undo.Undo();
            Assert.Equal("John Smith", NameOf(father.ID));
            Assert.Equal(father.ID, _db.DbRelationshipManager.Get(marriage).Person1ID);
        }

        [Fact]
        public void SeveralEditsInOneBoundaryUndoAsOne()
        {
            IDbFact name = AddPerson("John", "Smith");
            IDbFact other = AddPerson("Mary", "Jones");
            using (new CommandBoundary("Rename both", _undo))
            {
                Rename(name, "Jack");
                Rename(other, "Ann");
            }

            Assert.True(_undo.Undo());
            Assert.False(_undo.CanUndo);
            Assert.Equal(("John Smith", "Mary Jones"), (NameOf(name.LinkId), NameOf(other.LinkId)));
        }

        [Fact]
        public void TheChangeLogListsHidesAndReducesMacroCommands()
        {
            IDbFact name = AddPerson("John", "Smith");
            long before = _db.DbChangeLogManager.MacroCommandCount;
            Rename(name, "Jack");
            Rename(name, "Joe");
            Assert.Equal(before + 2, _db.DbChangeLogManager.MacroCommandCount);

            MacroCommand last = _db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Last();
            CommandInfo info = _db.DbChangeLogManager.GetCommandInfoByMacroCommandId((int)last.Id).Single();
            Assert.Equal(("Rename", "Edited fact"), (last.Title, info.Title));
            Assert.StartsWith("Name Joe Smith (Text: ", info.Description);
            Assert.Equal(info.Description, last.Description);
            Assert.True(_db.DbChangeLogManager.MacroCommandHasDetailedCommands(last.Id.Value, out long? single));
            Assert.Equal(info.Description, _db.DbChangeLogManager.GetDetailedCommandInfo(single.Value).Description);

            Assert.True(_db.DbChangeLogManager.HideMacroCommandById((int)last.Id));
            Assert.True(_db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Last().IsHidden);
            _db.DbChangeLogManager.ReduceChangeLogSize(1, null, CancellationToken.None);
            Assert.Equal(1, _db.DbChangeLogManager.MacroCommandCount);
        }

        [Fact]
        public void UnrollRevertsTheChosenChangeAndAllLaterOnes()
        {
            IDbFact name = AddPerson("John", "Smith");
            long before = _db.DbChangeLogManager.MacroCommandCount;
            Rename(name, "A");
            long first = _db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Last().Id.Value;
            Rename(name, "B");
            Rename(name, "C");

            using (CommandUnrollChanges unroll = _db.DbChangeLogManager.GetUnrollCommand(first, null, true))
            {
                unroll.Execute();
            }
            Assert.Equal("John Smith", NameOf(name.LinkId));
            Assert.Equal(before, _db.DbChangeLogManager.MacroCommandCount);
        }

        [Fact]
        public void StickyNoteCommandsUndo()
        {
            var notes = _db.DbStickyNoteManager;
            IDbStickyNote note = notes.CreateStickyNote(AddPerson("John", "Smith").LinkId, "John Smith", "n1", "check", "a@b.c", "a",
                "x", null, false, DateTime.UtcNow, DateTime.UtcNow);
            var before = ((NextDbRecord)note).AsDictionary();
            note.ProcessingStatus = ProcessingStatus.Completed;
            note.IsDeleted = true;
            var after = ((NextDbRecord)note).AsDictionary();
            var macro = new StickyNoteMacroCommand("Process note");
            macro.Add(new CommandSetStickyNoteProcessed(notes, after));
            macro.Add(CommandSetStickyNoteIsDeleted.Create(notes, before, after));

            _undo.Execute(macro);
            Assert.Equal((ProcessingStatus.Completed, true), (notes.GetNotes().Concat(notes.GetDeletedNotes()).Single().ProcessingStatus, notes.GetDeletedNotesCount() == 1));
            _undo.Undo();
            IDbStickyNote undone = notes.GetNotes().Single();
            Assert.Equal((ProcessingStatus.Unread, false), (undone.ProcessingStatus, undone.IsDeleted));
        }

        [Fact]
        public void InvalidatingADynamicFilterIsLoggedAndUndone()
        {
            int person = AddPerson("John", "Smith").LinkId;
            IDbDynamicFilter filter = _db.DbDynamicFilterManager.AddDynamicFilter(new long[] { person }, "Group", DynamicFilterType.Custom, person, null, true, true);
            long before = _db.DbChangeLogManager.MacroCommandCount;
            using (new CommandBoundary("Invalidate", _undo))
            {
                CommandInvalidateDynamicFilter.RegisterCommand(_db.DbDynamicFilterManager, filter.ID);
            }
            Assert.Equal(before + 1, _db.DbChangeLogManager.MacroCommandCount);

            _undo.Undo();
            Assert.Equal(before, _db.DbChangeLogManager.MacroCommandCount);
        }

        [Theory]
        [InlineData(false, false, 1, "John Smith")]
        [InlineData(true, false, 1, "Jack Smith")]
        [InlineData(false, true, 0, "Joe Smith")]
        public void ANestedBoundaryJoinsItsOuterOneAndACancelDropsItsCommands(bool cancelInner, bool cancelOuter, int undoEntries, string nameAfterUndo)
        {
            IDbFact name = AddPerson("John", "Smith");
            using (var outer = new CommandBoundary("Outer", _undo))
            {
                using (var inner = new CommandBoundary("Inner", _undo))
                {
                    Rename(name, "Jack");
                    if (cancelInner)
                    {
                        inner.Cancel();
                    }
                }
                Rename(name, "Joe");
                if (cancelOuter)
                {
                    outer.Cancel();
                }
            }

            int entries = 0;
            while (_undo.Undo())
            {
                entries++;
            }
            Assert.Equal((undoEntries, nameAfterUndo), (entries, NameOf(name.LinkId)));
        }

        [Fact]
        public void NothingIsRecordedOutsideABoundaryOrWhileUndoing()
        {
            IDbFact name = AddPerson("John", "Smith");
            long before = _db.DbChangeLogManager.MacroCommandCount;
            name.Text = PersonName.Encode("Jack", "Smith", null);
            name.Save();
            Assert.Equal(before, _db.DbChangeLogManager.MacroCommandCount);

            Rename(name, "Joe");
            _undo.Undo();
            _undo.Redo();
            _undo.Undo();
            Assert.Equal(before, _db.DbChangeLogManager.MacroCommandCount);
            Assert.False(_undo.Undo());
            Assert.Equal("Jack Smith", NameOf(name.LinkId));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void ATransactionOpensACommandBoundaryThatARollbackDrops(bool commit, bool rollback)
        {
            IDbFact name = AddPerson("John", "Smith");
            _db.TransactionCommandCreator = () => new CommandBoundary("Transaction", _undo);
            using (var transaction = _db.BeginTransaction(true))
            {
                name.Text = PersonName.Encode("Jack", "Smith", null);
                name.Save();
                if (commit)
                {
                    transaction.Commit();
                }
                else if (rollback)
                {
                    transaction.Rollback();
                }
            }

            Assert.Equal(commit, _undo.CanUndo);
        }
    }
}
