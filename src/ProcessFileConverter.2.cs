/*
 * Converts a file between two file versions by running convert.exe from the application's startup
 * folder as a hidden child process, then mapping its exit code to a result or an exception.
 * CanConvert runs the tool with a /v switch to ask whether a conversion path exists. Convert
 * builds the command line from the constructor's source and target descriptors, the file name and
 * SyncFilename. Both calls block until the process exits.
 */
using VELBELIO.Data.NextDB.Converters;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows.Forms;

namespace VELBELIO.Data.NextDB
{
    public class ProcessFileConverter : FileConverter
    {
        private const int Success = 0;
        private const int Error = -1;
        private const int NoConverter = -2;
        private const int IntegrityCheckFailed = -3;
        private const int SecurityException = -4;
        private FileDescriptor _sourceVersion;
        private FileDescriptor _targetVersion;
        public override string ConverterPassword
        {
            get
            {
                return string.Empty;
            }
        }
        public ProcessFileConverter(FileDescriptor sourceVersion, FileDescriptor targetVersion)
        {
            _sourceVersion = sourceVersion;
            _targetVersion = targetVersion;
        }
        /// <summary>
        /// Exit code 0 means the conversion is possible and -2 means it is not; any other code
        /// throws. The descriptors are formatted with ToString, and the given parameters are used
        /// rather than the instance's Source and Target.
        /// </summary>
        public override bool CanConvert(FileDescriptor source, FileDescriptor target)
        {
            string filename = string.Format("/iv {0} /ov {1} /v", source, target);
            Process process = Process.Start(new ProcessStartInfo(Path.Combine(Application.StartupPath, "convert.exe"), filename)
            {
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            });
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                return true;
            }
            if (process.ExitCode == -2)
            {
                return false;
            }
            throw new Exception("Error: " + process.ExitCode + " calling convert.exe");
        }
        public override FileDescriptor Source
        {
            get
            {
                return _sourceVersion;
            }
        }
        public override FileDescriptor Target
        {
            get
            {
                return _targetVersion;
            }
        }
        public override void Convert(string filename)
        {
            Convert(filename, ActionBeforeConvert.None);
        }
        public override void Convert(string filename, ActionBeforeConvert doBeforeConvert)
        {
            string filename2 = null;
            // Three command forms: with a sync file set, the file name is passed twice followed by
            // the sync file; when both versions are 0 the tool is only asked to compact the file;
            // otherwise the two versions and the file name are passed. For example, versions 0 and
            // 0 with no sync file give /compact "path".
            if (!string.IsNullOrEmpty(SyncFilename))
            {
                filename2 = string.Format("/iv {0} /ov {1} \"{2}\" \"{2}\" \"{3}\"", new object[]
                {
                    _sourceVersion,
                    _targetVersion,
                    filename,
                    SyncFilename
                });
            }
            else if (_sourceVersion.FileVersion == 0 && _targetVersion.FileVersion == 0)
            {
                filename2 = string.Format("/compact \"{0}\"", filename);
            }
            else
            {
                filename2 = string.Format("/iv {0} /ov {1} \"{2}\"", _sourceVersion, _targetVersion, filename);
            }
            // FixFile prepends /fix to whichever command was built; any other action leaves the
            // command unchanged.
            Process process = Process.Start(new ProcessStartInfo(Path.Combine(Application.StartupPath, "convert.exe"), doBeforeConvert == ActionBeforeConvert.FixFile ? "/fix " + filename2 : filename2)
            {
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            });
            process.WaitForExit();
            // -4 becomes a SecurityException naming the file, -3 an integrity-check exception, -2
            // and -1 generic exceptions, and 0 success; any other code falls through to the final
            // throw.
            switch (process.ExitCode)
            {
                case -4:
                    throw new SecurityException(filename);
                case -3:
                    throw new FileConverterIntegrityCheckFailedException();
                case -2:
                    throw new Exception("No conversion available for file");
                case -1:
                    throw new Exception("Unknown error converting file");
                case 0:
                    return;
            }
            throw new Exception("Unknown error " + process.ExitCode + " converting file");
        }
        /// <summary>
        /// Always reports success without touching the file.
        /// </summary>
        protected override bool FixFile(string filename)
        {
            return true;
        }
    }
}
