/*
 * Checks the file converters without running an external converter: how equal descriptors give no
 * converter, how a descriptor string parses, how exit codes become exceptions, how a chain orders
 * its steps and how compaction shrinks a tree file. Two private subclasses reach protected
 * converter members. ExitCodes lets the tests call the exit-code mapping directly. Step records
 * each call in a shared list, so the chain test can compare the order of calls as a single joined
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Converters;
using Xunit;
using Action = VELBELIO.Data.NextDB.Converters.FileConverter.ActionBeforeConvert;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>
    /// The converters' branches that need neither convert.exe nor the helper assembly beside the program: under the
    /// test host neither sits in the runner's folder, so the integrity check is assumed passed and a repair fails.
    /// </summary>
    public class ConverterTests
    {
        [Fact]
        public void GetConverter_EqualDescriptors_GivesNoConverter()
        {
            // When source and target describe the same version, the factory returns null rather
            // than a converter that does nothing.
            Assert.Null(DbProviderFactory.GetConverter(new FileDescriptor(8, 0), new FileDescriptor(8, 0)));
        }

        [Fact]
        public void TryParse_KeepsThePlatform()
        {
            // The third number is kept, so "8.1.2" does not collapse to an 8.1 descriptor.
            Assert.True(FileDescriptor.TryParse("8.1.2", out FileDescriptor descriptor));
            Assert.Equal(new FileDescriptor(8, 1, 2), descriptor);
        }

        [Theory]
        [InlineData(0, null, null)]
        [InlineData(-1, typeof(Exception), "Unknown error converting")]
        [InlineData(-2, typeof(Exception), "No conversion")]
        [InlineData(-3, typeof(FileConverterIntegrityCheckFailedException), null)]
        [InlineData(-4, typeof(SecurityException), "tree.db")]
        [InlineData(-5, typeof(DiscFullException), null)]
        [InlineData(7, typeof(Exception), "Unknown error 7")]
        public void ExitCode_MapsToItsException(int exitCode, Type expected, string message)
        {
            // Record.Exception returns null when nothing is thrown, so exit code 0 is expected to
            // give a null type.
            Exception e = Record.Exception(() => ExitCodes.Map(exitCode, "tree.db"));

            // The exact type is compared, not assignability, so a subclass of Exception would fail
            // the generic rows.
            Assert.Equal(expected, e?.GetType());
            // Rows with a null message check only the type; the -4 row checks that the file name
            // appears in the text, and the 7 row checks that an unknown code is echoed back.
            if (message != null)
            {
                Assert.Contains(message, e.Message);
            }
        }

        [Theory]
        [InlineData(Action.None, "1.0.0>2.0.0 sync|2.0.0>3.0.0 sync")]
        [InlineData(Action.CheckIntegrity, "1.0.0>2.0.0 sync|2.0.0>3.0.0 sync")]
        [InlineData(Action.FixFile, "fix|1.0.0>2.0.0 sync|2.0.0>3.0.0 sync")]
        public void Chain_RunsInOrder_AndOnlyTheFirstStepGetsThePreConvertAction(Action action, string expected)
        {
            // Both steps append to the same list, so the joined log shows the order in which the
            // chain called them.
            var log = new List<string>();
            // SyncFilename is set on the chain only, yet each step logs "sync", so the chain hands
            // it down to every step.
            var chain = new CompoundFileConverter(new Step(1, 2, log), new Step(2, 3, log)) { SyncFilename = "sync" };

            // Only FixFile adds "fix", and only once, before the first step; CheckIntegrity leaves
            // the log the same as None.
            chain.Convert("tree.db", action);

            Assert.Equal(expected, string.Join("|", log));
            // The chain reports the first step's source and the last step's target, here 1.0 to
            // 3.0.
            Assert.Equal(new FileDescriptor(1, 0), chain.Source);
            Assert.Equal(new FileDescriptor(3, 0), chain.Target);
        }

        [Fact]
        public void CompactConverter_FixWithoutTheHelperAssembly_Throws()
        {
            string file = Path.Combine(Path.GetTempPath(), "no-tree.db");

            // The integrity check on a missing file returns without throwing, while FixFile on the
            // same path throws.
            new CompactConverter().Convert(file, Action.CheckIntegrity);
            Assert.Throws<FileNotFoundException>(() => new CompactConverter().Convert(file, Action.FixFile));
        }

        [Fact]
        public void CompactingATreeAfterManyDeletes_ShrinksTheFile_AndKeepsItsPeople()
        {
            using (var tree = new Tree())
            {
                tree.AddPerson("John", "Smith");
                // ToList runs all 200 adds before any removal, so the 400-character names first
                // fill pages that the removals then leave empty.
                foreach (IDbPerson person in Enumerable.Range(0, 200).Select(i => tree.AddPerson(new string('x', 400), "Gone")).ToList())
                {
                    Assert.True(person.Remove());
                }
                long before = new FileInfo(tree.TreeFile).Length;

                // The compaction result is measured against the size read before it, which
                // includes the freed pages.
                Assert.True(tree.Db.CompactAndRepairDatabase());

                Assert.True(new FileInfo(tree.TreeFile).Length < before);
                // The file is reopened, so only the person who was kept is read back from disk.
                Assert.Equal(new[] { "John Smith" }, tree.Reopen().DbPersonManager.GetAll().Select(p => p.FullName));
            }
        }

        private sealed class Tree : TestTree
        {
        }

        /// <summary>Reaches ProcessFileConverter's exit-code mapping without starting convert.exe.</summary>
        private sealed class ExitCodes : ProcessFileConverter
        {
            /// <summary>
            /// Never called: Map is static and needs no instance, so the null arguments are never
            /// used.
            /// </summary>
            private ExitCodes() : base(null, null)
            {
            }

            public static void Map(int exitCode, string filename)
            {
                // Called from a static method, so ThrowOnExitCode is static and protected, and
                // this subclass exists only to reach it.
                ThrowOnExitCode(exitCode, filename);
            }
        }

        /// <summary>A conversion step that logs what it is asked to do.</summary>
        private sealed class Step : SQLiteSourceFileConverter
        {
            private readonly FileDescriptor _source;
            private readonly FileDescriptor _target;
            private readonly List<string> _log;

            public Step(int source, int target, List<string> log)
            {
                _source = new FileDescriptor(source, 0);
                _target = new FileDescriptor(target, 0);
                _log = log;
            }

            public override string ConverterPassword => string.Empty;
            public override FileDescriptor Source => _source;
            public override FileDescriptor Target => _target;

            /// <summary>
            /// Writes "source&gt;target sync" with no file work; FileDescriptor prints as three
            /// numbers such as "1.0.0".
            /// </summary>
            public override void Convert(string filename)
            {
                _log.Add(Source + ">" + Target + " " + SyncFilename);
            }

            /// <summary>
            /// Returns true so the chain goes on to convert after the fix.
            /// </summary>
            protected override bool FixFile(string filename)
            {
                _log.Add("fix");
                return true;
            }
        }
    }
}
