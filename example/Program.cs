/*
 * Builds a three-person family in a tree file and reads it back, or runs a maintenance job on the
 * file when given more than one argument. Main opens the file through Open, lets AddFamily write
 * the people, the marriage and the child link, and closes the database. It then opens the file a
 * second time, so Print works from a fresh database over the same file. AddPerson gives each
 * person name, sex and birth facts, and FactText and SexText turn stored facts back into text for
 * Print. Exit codes are 0 on success, 1 when convert finds no converter, and 2 for bad arguments
 * or an unknown job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Converters;

namespace FamilyTreeExample
{
    /// <summary>
    /// Writes a small family into a tree file through the library's managers and records, closes
    /// the file, opens it again and prints every person with facts, spouse and children; with a
    /// job before the file (check, fix, compact, convert) it runs that file job instead.
    /// Usage: FamilyTreeExample.exe tree-file | check|fix|compact tree-file | convert tree-file from to
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Two or more arguments mean a job name followed by its file, so the one-argument form
            // below is the only path that writes and prints.
            if (args.Length > 1)
                return RunFileJob(args);
            // Zero arguments end here with code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FamilyTreeExample.exe <tree file> | check|fix|compact <tree file> | convert <tree file> <from> <to>");
                return 2;
            }
            string file = args[0];

            // Each pass opens its own database and closes it before the next pass starts;
            // AddFamily writes through the managers of this first one.
            IVelbelioDatabaseNext db = Open(file);
            AddFamily(db);
            db.Close();

            db = Open(file);
            Print(db);
            db.Close();
            return 0;
        }

        /// <summary>
        /// The file jobs, which need the maker's tools beside the program (convert.exe, x64/x86 helper):
        /// check or fix a file, compact it, or convert it between two versions such as 8.0.0 and 8.1.0.
        /// </summary>
        private static int RunFileJob(string[] args)
        {
            string file = args[1];
            // The job name is matched exactly, so "Check" or "COMPACT" falls to the unknown-job
            // branch.
            switch (args[0])
            {
                case "check":
                    new CompactConverter().Convert(file, FileConverter.ActionBeforeConvert.CheckIntegrity);
                    break;
                case "fix":
                    new CompactConverter().Convert(file, FileConverter.ActionBeforeConvert.FixFile);
                    break;
                case "compact":
                    new ProcessFileConverter(new FileDescriptor(0, 0), new FileDescriptor(0, 0)).Convert(file);
                    break;
                case "convert":
                    FileDescriptor.TryParse(args[2], out FileDescriptor from);
                    FileDescriptor.TryParse(args[3], out FileDescriptor to);
                    // GetConverter gives null when it has no converter between the two
                    // descriptors; that case prints a message and returns 1 without calling
                    // Convert.
                    FileConverter converter = DbProviderFactory.GetConverter(from, to);
                    if (converter == null)
                    {
                        Console.WriteLine("no conversion from " + from + " to " + to);
                        return 1;
                    }
                    converter.Convert(file);
                    break;
                default:
                    Console.Error.WriteLine("unknown job: " + args[0]);
                    return 2;
            }
            // Reached only by check, fix, compact, and a convert that found a converter.
            Console.WriteLine(args[0] + ": done");
            return 0;
        }

        /// <summary>The host's start: the factory for the file, its storage, the database (the file is created when missing).</summary>
        private static IVelbelioDatabaseNext Open(string file)
        {
            // The factory is chosen for this file, then gives a storage provider over the file and
            // a data provider over that storage; the caller closes what is returned.
            DbProviderFactory factory = DbProviderFactory.GetFactoryForFile(file);
            IVelbelioFileDatabase storage = factory.CreateStorageProvider(file);
            return factory.CreateDataProvider(storage, true);
        }

        private static void AddFamily(IVelbelioDatabaseNext db)
        {
            // Each AddPerson call creates the person and saves its three facts before returning.
            IDbPerson father = AddPerson(db, "John", "Smith", PersonSex.SexMale, "12 Mar 1950", "Boston, Massachusetts");
            IDbPerson mother = AddPerson(db, "Mary", "Jones", PersonSex.SexFemale, "3 Jul 1952", "Salem, Massachusetts");
            IDbPerson child = AddPerson(db, "Ann", "Smith", PersonSex.SexFemale, "1 Jan 1980", "Boston, Massachusetts");

            IDbRelationship marriage = db.DbRelationshipManager.CreateRelationship(father, mother);
            // The marriage fact belongs to the relationship rather than to either person, and it
            // is saved before it is marked preferred.
            IDbFact married = marriage.CreateFact(0, FactTypeData.Marriage);
            // ParseDate returns IDate, so the cast gives the Date that EncodeDate is called on;
            // "20 Jun 1975" reads as day 20, month 6, year 1975.
            married.Date = ((Date)new DateAuthority().ParseDate("20 Jun 1975")).EncodeDate();
            married.Save();
            db.DbFactManager.SetFactPreferred(married);
            // Both spouses get the same relationship and fact as preferred, and each person record
            // is saved after that change.
            father.SetPreferredRelationship(marriage, married);
            father.Save();
            mother.SetPreferredRelationship(marriage, married);
            mother.Save();

            // The child link is made from the marriage, which is how Print later finds Ann under
            // the relationship.
            IDbChildRelationship parents = child.CreateChildRelationship(marriage);
            db.DbChildRelationshipManager.SetPreferredChildRelationship(child, parents);
        }

        private static IDbPerson AddPerson(IVelbelioDatabaseNext db, string given, string surname, PersonSex sex, string birthDate, string birthPlace)
        {
            IDbPerson person = db.DbPersonManager.CreatePerson(0, Guid.Empty);

            // Every fact follows the same order: create it on the person, fill Text, Date or
            // Place, Save, then mark it preferred.
            IDbFact name = person.CreateFact(0, FactTypeData.Name);
            name.Text = PersonName.Encode(given, surname, null);
            name.Save();
            person.SetFactPreferred(name);

            IDbFact sexFact = person.CreateFact(0, FactTypeData.Sex);
            // The enum's integer value is stored as decimal text; SexText matches only "0" and
            // "1".
            sexFact.Text = ((int)sex).ToString();
            sexFact.Save();
            person.SetFactPreferred(sexFact);

            IDbFact birth = person.CreateFact(0, FactTypeData.Birth);
            // Parsed like the marriage date; text that ParseDate cannot read throws
            // DateParseException here.
            birth.Date = ((Date)new DateAuthority().ParseDate(birthDate)).EncodeDate();
            birth.Place = db.DbPlaceManager.CreatePlace(birthPlace);
            birth.Save();
            person.SetFactPreferred(birth);
            return person;
        }

        private static void Print(IVelbelioDatabaseNext db)
        {
            // People come out in ID order and each person's facts in fact-type ID order, so with
            // Name 1, Birth 2 and Sex 48 the lines run name, birth, then sex.
            foreach (IDbPerson person in db.DbPersonManager.GetAll().OrderBy(p => p.ID))
            {
                Console.WriteLine("{0} (#{1}), sex {2}", person.FullName, person.ID, SexText(person.Sex));
                foreach (IDbFact fact in person.Facts.OrderBy(f => f.FactTypeId))
                {
                    // The ?. prints an empty label when Get gives null for the fact type.
                    Console.WriteLine("  {0}: {1}", db.DbFactTypeManager.Get(fact.FactTypeId)?.Name, FactText(fact));
                }
                foreach (IDbRelationship relationship in person.Relationships)
                {
                    // A relationship stores two person IDs and the spouse is whichever one is not
                    // the current person, so John's marriage names Mary and Mary's names John.
                    int spouseId = relationship.Person1ID == person.ID ? relationship.Person2ID : relationship.Person1ID;
                    IDbPerson spouse = db.DbPersonManager.Get(spouseId);
                    IDbFact married = relationship.GetFactPreferred(FactTypeData.Marriage);
                    // A missing spouse or marriage fact leaves that part blank instead of
                    // throwing.
                    Console.WriteLine("  spouse: {0}{1}", spouse?.FullName, married == null ? string.Empty : ", married " + FactText(married));
                    foreach (IDbChildRelationship child in db.DbChildRelationshipManager.GetChildRelationships(relationship))
                    {
                        Console.WriteLine("  child: {0}", db.DbPersonManager.Get(child.PersonId)?.FullName);
                    }
                }
            }
        }

        private static string FactText(IDbFact fact)
        {
            // Date and place come first for every fact type; ?. turns a missing date, place or
            // decoded value into null.
            var parts = new List<string> { fact.Date?.DecodeDate()?.ToString(), fact.Place?.Name.DecodePlaceName()?.Text };
            if (fact.FactTypeId == FactTypeData.Name)
            {
                // Name text is stored encoded and must go through PersonName.Decode to print.
                parts.Add(PersonName.Decode(fact.Text).FullName);
            }
            else if (fact.FactTypeId == FactTypeData.Sex)
            {
                parts.Add(SexText(fact.Text));
            }
            else
            {
                parts.Add(fact.Text);
            }
            // Null and empty parts are dropped, so a fact with only a date prints just the date,
            // with no stray commas.
            return string.Join(", ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        private static string SexText(string code)
        {
            // Any other code, null included, gives "unknown".
            switch (code)
            {
                case "0":
                    return "male";
                case "1":
                    return "female";
                default:
                    return "unknown";
            }
        }
    }
}
