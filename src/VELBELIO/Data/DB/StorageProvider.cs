using System.IO;

namespace VELBELIO.Data.DB
{
    /// <summary>File-level conventions of a tree file.</summary>
    public static class StorageProvider
    {
        /// <summary>
        /// The folder that holds a tree's media: "&lt;name&gt; Media" beside the tree file, for example
        /// "C:\Trees\Smith.db" gives "C:\Trees\Smith Media".
        /// </summary>
        public static string GetMediaDirectory(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName)) ?? string.Empty;
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + " Media");
        }
    }
}
