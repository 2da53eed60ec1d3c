using System.IO;
using System.Linq;

namespace VELBELIO.Shared
{
    /// <summary>
    /// File path helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Makes a stored path usable here: both '\' and '/' become the platform separator and
        /// characters not allowed in a file name are replaced by '_'.
        /// </summary>
        public static string GetValidatedFilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var invalid = Path.GetInvalidFileNameChars();
            var parts = path.Split('\\', '/')
                .Select(part => new string(part.Select(c => invalid.Contains(c) ? '_' : c).ToArray()));
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// Full path of a database file for a SQLite "Data Source": relative paths are made
        /// absolute and a UNC path gets its leading backslashes doubled.
        /// </summary>
        public static string PrepareDataSourceFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            if (filePath.StartsWith(@"\\"))
            {
                return filePath.StartsWith(@"\\\\") ? filePath : @"\\" + filePath;
            }

            return Path.GetFullPath(filePath);
        }
    }
}
