using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Converters;

namespace VELBELIO.Data.NextDB
{
  /// <summary>
  /// Provides ability to convert between different NextDB file formats
  /// by calling an external conversion utility.
  /// </summary>
  public class ProcessFileConverter : FileConverter
  {
    /// <summary>
    /// Exit codes returned by convert.exe. Convert maps each one to an exception.
    /// </summary>
    private const int Success = 0;
    const int Error = -1;
    const int NoConverter = -2;
    const int IntegrityCheckFailed = -3;
    const int SecurityException = -4;
    const int DiskFull = -5;

    private FileDescriptor _sourceVersion;
    private FileDescriptor _targetVersion;

    /// <summary>
    /// Not used by this type of Converter
    /// </summary>
    public override string ConverterPassword
    {
      get { return String.Empty; }
    }

    /// <summary>
    /// Create a new instance of ProcessConverter
    /// </summary>
    /// <param name="sourceVersion"></param>
    /// <param name="targetVersion"></param>
    public ProcessFileConverter(FileDescriptor sourceVersion, FileDescriptor targetVersion)
    {
      _sourceVersion = sourceVersion;
      _targetVersion = targetVersion;
    }

    /// <summary>
    /// Returns true if conversion is supported
    /// </summary>
    /// <param name="source"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public override bool CanConvert(FileDescriptor source, FileDescriptor target)
    {
      // "/v" only asks whether the version pair is supported. Both descriptors are formatted with
      // their ToString.
      string args = string.Format("/iv {0} /ov {1} /v", source, target);
      // The tool is resolved from the application's startup folder, not the working directory.
      ProcessStartInfo psi = new ProcessStartInfo(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "convert.exe"), args);
      psi.UseShellExecute = false;
      psi.WindowStyle = ProcessWindowStyle.Hidden;
      psi.CreateNoWindow = true;
      Process process = Process.Start(psi);

      // Blocks the calling thread until the tool exits.
      process.WaitForExit();
      // Read as a signed byte: on Linux an exit code is one byte, so -2 arrives as 254.
      int exitCode = (sbyte)process.ExitCode;
      if (exitCode == Success)
      {
        return true;
      }
      // Only 0 and -2 are answers. Any other exit code means the check itself failed.
      if (exitCode == NoConverter)
      {
        return false;
      }
      else
      {
        throw new Exception("Error: " + exitCode.ToString() + " calling convert.exe");
      }
    }

    /// <summary>
    /// Source Version
    /// </summary>
    public override FileDescriptor Source
    {
      get { return _sourceVersion; }
    }

    /// <summary>
    /// Target Version
    /// </summary>
    public override FileDescriptor Target
    {
      get { return _targetVersion; }
    }

    /// <summary>
    /// Convert a file to a new version
    /// </summary>
    /// <param name="filename"></param>
    public override void Convert(string filename)
    {
      Convert(filename, ActionBeforeConvert.None);
    }

    /// <summary>
    /// Convert a file to a new version
    /// </summary>
    /// <param name="filename"></param>
    public override void Convert(string filename, ActionBeforeConvert doBeforeConvert)
    {
      string args;
      // Precedence: a sync target wins over compaction, and compaction over a plain convert. Sync
      // passes the file twice, then the sync file, each quoted for paths with spaces.
      if (!string.IsNullOrEmpty(SyncFilename))
      // Sync - for folder sync
      {
        args = string.Format("/iv {0} /ov {1} \"{2}\" \"{2}\" \"{3}\"", _sourceVersion, _targetVersion, filename, SyncFilename);
      }
      else if (_sourceVersion.FileVersion == 0 && _targetVersion.FileVersion == 0)
      // Compress - if it's a V2 to V2 conversion, it's to do with compact
      {
        args = string.Format("/compact \"{0}\"", filename);
      }
      else
      // Convert - for folder convert
      {
        args = string.Format("/iv {0} /ov {1} \"{2}\"", _sourceVersion, _targetVersion, filename);
      }

      if (doBeforeConvert == ActionBeforeConvert.FixFile)
      {
        // Prepended so the fix flag comes before the operation's arguments.
        args = "/fix " + args;
      }

      ProcessStartInfo psi = new ProcessStartInfo(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "convert.exe"), args);
      psi.UseShellExecute = false;
      psi.WindowStyle = ProcessWindowStyle.Hidden;
      psi.CreateNoWindow = true;
      Process process = Process.Start(psi);

      process.WaitForExit();
      ThrowOnExitCode((sbyte)process.ExitCode, filename);
    }

    /// <summary>
    /// Maps an exit code of convert.exe to its exception; 0 returns.
    /// </summary>
    protected static void ThrowOnExitCode(int exitCode, string filename)
    {
      switch (exitCode)
      {
        case Success:
          // all ok!
          return;
        case Error:
          throw new Exception("Unknown error converting file");
        case NoConverter:
          throw new Exception("No conversion available for file");
        case IntegrityCheckFailed:
          throw new FileConverterIntegrityCheckFailedException();
        case SecurityException:
          // The file name becomes the exception message.
          throw new SecurityException(filename);
        case DiskFull:
          throw new DiscFullException();
        default:
          throw new Exception("Unknown error " + exitCode.ToString() + " converting file");

      }
    }

    /// <summary>
    /// No need to fix files in this way
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    protected override bool FixFile(string filename)
    {
      return true;
    }

  }
}
