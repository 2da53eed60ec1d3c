/*
 * Exercises undo, redo, command boundaries and the change log on a tree opened through TestTree.
 * One CommandManager is made current in the constructor and is also what transactions of Db record
 * into. Edits grouped in a CommandBoundary become one undo entry and one macro command in the log.
 * The tests undo, redo, unroll, hide, reduce or delete those entries and read names back through
 * NameOf. Several tests Reopen the tree to check that the result was stored in the file.
 */
using System;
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
    public class UndoAndChangeLogTests : TestTree
    {
        /// <summary>
        /// The undo stack shared by the tests' boundaries and by Db's transactions.
        /// </summary>
        private readonly CommandManager _undo = new CommandManager();

        public UndoAndChangeLogTests()
        {
            // Making _undo current lets the transaction creator below record into the same stack;
            // BeginTransaction then opens a boundary titled Transaction.
            CommandManager.Current = _undo;
            Db.TransactionCommandCreator = () => new CommandBoundary("Transaction", CommandManager.Current);
        }

        /// <summary>A person with the name; gives the name fact.</summary>
        private IDbFact AddName(string given, string surname)
        {
            // AddPerson makes the name fact preferred, so GetFactPreferred returns it; its LinkId
            // is the person's ID.
            return AddPerson(given, surname).GetFactPreferred(FactTypeData.Name);
        }

        /// <summary>
        /// Wraps the rename in its own boundary so it becomes one undo entry and one macro titled
        /// by title; the surname stays Smith.
        /// </summary>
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
            // Null once the person no longer exists, as after undoing a create.
            return Db.DbPersonManager.Get(personId)?.FullName;
        }

        [Fact]
        public void UndoRestoresAnEditedNameAndRedoRepeatsIt()
        {
            IDbFact name = AddName("John", "Smith");
            Rename(name, "Jack");
            Assert.Equal("Jack Smith", NameOf(name.LinkId));

            // Undo and Redo return true when there was an entry to apply.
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
                name = AddName("Ann", "Lee");
            }
            // Read after the boundary has closed, so the count includes the Add person macro,
            // which the undo then removes from the log.
            long macros = Db.DbChangeLogManager.MacroCommandCount;

            _undo.Undo();
            Assert.Null(Db.DbPersonManager.Get(name.LinkId));
            Assert.Equal(macros - 1, Db.DbChangeLogManager.MacroCommandCount);
            _undo.Redo();
            Assert.Equal("Ann Lee", NameOf(name.LinkId));
        }

        [Fact]
        public void UndoOfADeleteRestoresTheRecordWithItsLinks()
        {
            // Removing the father also removes the marriage; undo brings back the person and the
            // relationship with him as Person1.
            IDbPerson father = Db.DbPersonManager.Get(AddName("John", "Smith").LinkId);
            IDbPerson mother = Db.DbPersonManager.Get(AddName("Mary", "Jones").LinkId);
            int marriage = Db.DbRelationshipManager.CreateRelationship(father, mother).ID;
            using (new CommandBoundary("Delete person", _undo))
            {
                Assert.True(father.Remove());
            }
            Assert.Null(Db.DbRelationshipManager.Get(marriage));

            _undo.Undo();
            Assert.Equal("John Smith", NameOf(father.ID));
            Assert.Equal(father.ID, Db.DbRelationshipManager.Get(marriage).Person1ID);
        }

        [Fact]
        public void TheChangeLogListsHidesAndReducesMacroCommands()
        {
            // Two renames add two macros. The last has a single Edited fact command, whose
            // description starts with the new name and matches the macro's description.
            // MacroCommandHasDetailedCommands gives the ID of that single detailed command.
            IDbFact name = AddName("John", "Smith");
            long before = Db.DbChangeLogManager.MacroCommandCount;
            Rename(name, "Jack");
            Rename(name, "Joe");
            Assert.Equal(before + 2, Db.DbChangeLogManager.MacroCommandCount);

            MacroCommand last = Db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Last();
            CommandInfo info = Db.DbChangeLogManager.GetCommandInfoByMacroCommandId((int)last.Id).Single();
            Assert.Equal(("Rename", "Edited fact"), (last.Title, info.Title));
            Assert.StartsWith("Name Joe Smith (Text: ", info.Description);
            Assert.Equal(info.Description, last.Description);
            Assert.True(Db.DbChangeLogManager.MacroCommandHasDetailedCommands(last.Id.Value, out long? single));
            Assert.Equal(info.Description, Db.DbChangeLogManager.GetDetailedCommandInfo(single.Value).Description);

            Assert.True(Db.DbChangeLogManager.HideMacroCommandById((int)last.Id));
            Assert.True(Db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Last().IsHidden);
            // Hiding marks the macro, reducing to size 1 leaves one macro, and deleting it leaves
            // a log that stays empty after reopening.
            Db.DbChangeLogManager.ReduceChangeLogSize(1, null, CancellationToken.None);
            Assert.Equal(1, Db.DbChangeLogManager.MacroCommandCount);
            Db.DbChangeLogManager.DeleteCommand(Db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Single());
            Assert.Equal(0, Db.DbChangeLogManager.MacroCommandCount);
            Assert.Empty(Reopen().DbChangeLogManager.ReadMacroCommandsWithoutCommands());
        }

        [Theory]
        [InlineData("couple", "Added relationship", "John Smith & Mary Jones")]
        [InlineData("place", "Added place", "Boston")]
        [InlineData("delete", "Deleted person", "John Smith")]
        [InlineData("fact", "Edited fact", "Birth 1900 (Date: (empty) -> 1900; PlaceID: (empty) -> Boston)")]
        public void ChangeLogTextNamesTheChangedRecord(string change, string title, string description)
        {
            // Both people are created outside the boundary, so the macro named Change holds only
            // the one change. The fact case's description lists Date and PlaceID going from
            // (empty) to the new values.
            IDbPerson john = Db.DbPersonManager.Get(AddName("John", "Smith").LinkId);
            IDbPerson mary = Db.DbPersonManager.Get(AddName("Mary", "Jones").LinkId);
            using (new CommandBoundary("Change", _undo))
            {
                if (change == "couple")
                {
                    Db.DbRelationshipManager.CreateRelationship(john, mary);
                }
                else if (change == "place")
                {
                    Db.DbPlaceManager.CreatePlace("Boston");
                }
                else if (change == "fact")
                {
                    AddFact(john, FactTypeData.Birth, "1900", "Boston");
                }
                else
                {
                    john.Remove();
                }
            }

            long last = Db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Last().Id.Value;
            Assert.Contains((title, description), Db.DbChangeLogManager.GetCommandInfoByMacroCommandId((int)last).Select(i => (i.Title, i.Description)));
        }

        [Fact]
        public void UnrollRevertsTheChosenChangeAndAllLaterOnes()
        {
            // first is the macro of the rename to A. Unrolling from it reverts A, B and C back to
            // John and leaves the macro count where it was before A.
            IDbFact name = AddName("John", "Smith");
            long before = Db.DbChangeLogManager.MacroCommandCount;
            Rename(name, "A");
            long first = Db.DbChangeLogManager.ReadMacroCommandsWithoutCommands().Last().Id.Value;
            Rename(name, "B");
            Rename(name, "C");

            using (CommandUnrollChanges unroll = Db.DbChangeLogManager.GetUnrollCommand(first, null, true))
            {
                unroll.Execute();
            }
            Assert.Equal("John Smith", NameOf(name.LinkId));
            Assert.Equal(before, Db.DbChangeLogManager.MacroCommandCount);

            // The unroll is one undo entry: undo restores C, redo reverts it again, and a final
            // undo leaves C, which reopening shows is stored.
            Assert.True(_undo.Undo());
            Assert.Equal("C Smith", NameOf(name.LinkId));
            Assert.True(_undo.Redo());
            Assert.Equal("John Smith", NameOf(name.LinkId));
            _undo.Undo();
            Assert.Equal("C Smith", Reopen().DbPersonManager.Get(name.LinkId).FullName);
        }

        [Fact]
        public void StickyNoteCommandsUndo()
        {
            var notes = Db.DbStickyNoteManager;
            // The note is created outside any boundary, so only the macro executed below is on the
            // undo stack.
            IDbStickyNote note = notes.CreateStickyNote(AddName("John", "Smith").LinkId, "John Smith", "n1", "check", "a@b.c", "a",
                "x", null, false, DateTime.UtcNow, DateTime.UtcNow);
            // Snapshots taken before and after marking the note completed and deleted give the
            // commands the states to move between. After the macro runs, the note is listed as
            // deleted; undo brings back an unread, undeleted note, and redo applies both changes
            // again.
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
            _undo.Redo();
            Assert.Equal(ProcessingStatus.Completed, notes.GetNotes().Concat(notes.GetDeletedNotes()).Single().ProcessingStatus);
        }

        [Fact]
        public void InvalidatingADynamicFilterIsLoggedAndUndone()
        {
            // Invalidating inside a boundary adds one macro while the open filter still reports
            // its result set ready. Undoing removes that macro, and after reopening the filter
            // reads as not ready.
            int person = AddName("John", "Smith").LinkId;
            IDbDynamicFilter filter = Db.DbDynamicFilterManager.AddDynamicFilter(new long[] { person }, "Group", DynamicFilterType.Custom, person, null, true, true);
            long before = Db.DbChangeLogManager.MacroCommandCount;
            using (new CommandBoundary("Invalidate", _undo))
            {
                CommandInvalidateDynamicFilter.RegisterCommand(Db.DbDynamicFilterManager, filter.ID);
            }
            Assert.Equal(before + 1, Db.DbChangeLogManager.MacroCommandCount);

            Assert.True(Db.DbDynamicFilterManager.Get(filter.ID).ResultSetIsReady);

            _undo.Undo();
            Assert.Equal(before, Db.DbChangeLogManager.MacroCommandCount);
            Assert.False(Reopen().DbDynamicFilterManager.Get(filter.ID).ResultSetIsReady);
        }

        [Theory]
        [InlineData(false, false, 1, "John Smith", "Mary Jones")]
        [InlineData(true, false, 1, "Jack Smith", "Mary Jones")]
        [InlineData(false, true, 0, "Joe Smith", "Ann Smith")]
        public void ANestedBoundaryJoinsItsOuterOneAndACancelDropsItsCommands(bool cancelInner, bool cancelOuter, int undoEntries, string nameAfterUndo, string otherAfterUndo)
        {
            // Trace: with no cancel, the inner boundary joins the outer, so one entry reverts all
            // three renames. Cancelling the inner one drops only the Jack rename, so undo stops at
            // Jack. Cancelling the outer one leaves no entry, so Joe and Ann stay.
            IDbFact name = AddName("John", "Smith");
            IDbFact other = AddName("Mary", "Jones");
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
                Rename(other, "Ann");
                if (cancelOuter)
                {
                    outer.Cancel();
                }
            }

            // Undo is called until it returns false, counting the entries it applied.
            int entries = 0;
            while (_undo.Undo())
            {
                entries++;
            }
            Assert.Equal((undoEntries, nameAfterUndo, otherAfterUndo), (entries, NameOf(name.LinkId), NameOf(other.LinkId)));
        }

        [Fact]
        public void NothingIsRecordedOutsideABoundaryOrWhileUndoing()
        {
            // An edit made outside any boundary is saved but adds no macro and no undo entry.
            IDbFact name = AddName("John", "Smith");
            long before = Db.DbChangeLogManager.MacroCommandCount;
            name.Text = PersonName.Encode("Jack", "Smith", null);
            name.Save();
            Assert.Equal(before, Db.DbChangeLogManager.MacroCommandCount);

            // After undo, redo and undo of the rename, the macro count is back to where it was and
            // no entry is left, so the name stays Jack from the unrecorded edit.
            Rename(name, "Joe");
            _undo.Undo();
            _undo.Redo();
            _undo.Undo();
            Assert.Equal(before, Db.DbChangeLogManager.MacroCommandCount);
            Assert.False(_undo.Undo());
            Assert.Equal("Jack Smith", NameOf(name.LinkId));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void ATransactionOpensACommandBoundaryThatARollbackDrops(bool commit, bool rollback)
        {
            // BeginTransaction(true) opens a boundary through the creator set in the constructor.
            // Committing keeps the edit and one undo entry; rolling back, or disposing without
            // either call, restores John and leaves nothing to undo.
            IDbFact name = AddName("John", "Smith");
            using (var transaction = Db.BeginTransaction(true))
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

            Assert.Equal((commit, commit ? "Jack Smith" : "John Smith"), (_undo.CanUndo, NameOf(name.LinkId)));
        }
    }
}
