// Stand-in for the maker's file converter convert.exe, which ProcessFileConverter starts from the program's
// folder. Tree files are plain SQLite whose format version sits in PRAGMA user_version (version in the high
// 16 bits, revision in the low ones, as SQLiteSchema writes it). Every format here has the same tables, so an
// upgrade checks the file and stamps the new version. Exit codes are those ProcessFileConverter reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Mono.Data.Sqlite;
using VELBELIO.Data.DB.Util;

namespace ConvertTool
{
    /// <summary>
    /// convert [/fix] /compact "file" | convert [/fix] /iv S /ov T "file" ["output" ["sync file"]] |
    /// convert /iv S /ov T /v | convert /v (prints the routes).
    /// </summary>
    internal static class Program
    {
        private const int Success = 0;
        private const int Error = -1;
        private const int NoConverter = -2;
        private const int IntegrityCheckFailed = -3;
        private const int SecurityError = -4;
        private const int DiskFull = -5;

        private static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is SecurityException ||
                (e as SqliteException)?.ErrorCode == SQLiteErrorCode.ReadOnly || (e as SqliteException)?.ErrorCode == SQLiteErrorCode.Perm)
            {
                Console.Error.WriteLine(e.Message);
                return SecurityError;
            }
            catch (Exception e) when ((e as SqliteException)?.ErrorCode == SQLiteErrorCode.Full ||
                (e is IOException && (e.HResult == unchecked((int)0x80070070) || e.HResult == unchecked((int)0x80070027))))
            {
                Console.Error.WriteLine(e.Message);
                return DiskFull;
            }
            catch (SqliteException e) when (e.ErrorCode == SQLiteErrorCode.Corrupt || e.ErrorCode == SQLiteErrorCode.NotADatabase)
            {
                Console.Error.WriteLine(e.Message);
                return IntegrityCheckFailed;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return Error;
            }
        }

        private static int Run(string[] args)
        {
            bool fix = false, compact = false, versionQuery = false;
            int[] source = null, target = null;
            List<string> files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "/fix":
                        fix = true;
                        break;
                    case "/compact":
                        compact = true;
                        break;
                    case "/v":
                        versionQuery = true;
                        break;
                    case "/iv":
                        source = ParseDescriptor(i + 1 < args.Length ? args[++i] : null);
                        break;
                    case "/ov":
                        target = ParseDescriptor(i + 1 < args.Length ? args[++i] : null);
                        break;
                    default:
                        // Anything else is a file (on Linux a full path starts with "/" too).
                        files.Add(args[i]);
                        break;
                }
            }

            if (versionQuery)
            {
                if (source == null && target == null)
                {
                    Console.WriteLine("/compact: any file; /iv A.B.P /ov C.D.P: every A.B.P < C.D.P (an upgrade), same platform");
                    return Success;
                }
                if (source == null || target == null || !IsRoute(source, target))
                {
                    Console.WriteLine("no conversion");
                    return NoConverter;
                }
                Console.WriteLine(Format(source) + " -> " + Format(target));
                return Success;
            }

            if (compact)
            {
                if (files.Count != 1)
                {
                    throw new ArgumentException("/compact takes one file");
                }
                int result = Prepare(files[0], fix);
                if (result == Success)
                {
                    Execute(files[0], "VACUUM");
                }
                return result;
            }

            if (source == null || target == null || files.Count < 1 || files.Count > 3)
            {
                throw new ArgumentException("Use /iv A.B.P /ov C.D.P \"file\" [\"output\" [\"sync file\"]]");
            }
            if (!IsRoute(source, target) || !IsVersion(files[0], source))
            {
                Console.Error.WriteLine("No conversion from " + Format(source) + " to " + Format(target) + " for " + files[0]);
                return NoConverter;
            }
            int check = Prepare(files[0], fix);
            if (check != Success)
            {
                return check;
            }
            string output = files.Count > 1 ? files[1] : files[0];
            if (!string.Equals(Path.GetFullPath(output), Path.GetFullPath(files[0])))
            {
                File.Copy(files[0], output, true);
            }
            WriteVersion(output, target);
            // The tree's copy in a sync folder is brought to the same version when it is still at the old one.
            if (files.Count > 2 && File.Exists(files[2]) && IsVersion(files[2], source))
            {
                check = Prepare(files[2], fix);
                if (check != Success)
                {
                    return check;
                }
                WriteVersion(files[2], target);
            }
            return Success;
        }

        /// <summary>Repairs the file first when asked, then runs the integrity check.</summary>
        private static int Prepare(string file, bool fix)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("No such file: " + file, file);
            }
            DbFixer fixer = new DbFixer();
            if (fix)
            {
                fixer.FixFile(file, null, null);
            }
            if (!fixer.CheckIntegrity(file, null))
            {
                Console.Error.WriteLine("Integrity check failed: " + file);
                return IntegrityCheckFailed;
            }
            return Success;
        }

        private static int[] ParseDescriptor(string text)
        {
            string[] parts = (text ?? string.Empty).Split('.');
            int[] value = new int[3];
            if (parts.Length != 3 || !int.TryParse(parts[0], out value[0]) || !int.TryParse(parts[1], out value[1]) || !int.TryParse(parts[2], out value[2]))
            {
                throw new ArgumentException("A file version is written A.B.P, not " + text);
            }
            return value;
        }

        private static string Format(int[] descriptor)
        {
            return string.Join(".", descriptor);
        }

        /// <summary>Upgrades only: a newer version or revision on the same platform, within what user_version holds.</summary>
        private static bool IsRoute(int[] source, int[] target)
        {
            bool fits = target[0] >= 0 && target[0] < 0x8000 && target[1] >= 0 && target[1] <= 0xFFFF;
            bool newer = source[0] < target[0] || (source[0] == target[0] && source[1] < target[1]);
            return fits && newer && source[2] == target[2];
        }

        private static bool IsVersion(string file, int[] descriptor)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("No such file: " + file, file);
            }
            using (SqliteConnection connection = Open(file))
            using (SqliteCommand command = new SqliteCommand("PRAGMA user_version", connection))
            {
                long value = Convert.ToInt64(command.ExecuteScalar());
                return (value >> 16) == descriptor[0] && (value & 0xFFFF) == descriptor[1];
            }
        }

        private static void WriteVersion(string file, int[] descriptor)
        {
            Execute(file, "PRAGMA user_version = " + ((descriptor[0] << 16) | descriptor[1]));
        }

        private static void Execute(string file, string sql)
        {
            using (SqliteConnection connection = Open(file))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        private static SqliteConnection Open(string file)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            return connection;
        }
    }
}
