/*
 * Moves a file into the freedesktop trash under XDG_DATA_HOME, or under ~/.local/share when that
 * is unset. It writes a .trashinfo record with the escaped original path and the local deletion
 * time so the file can be restored.
 */
using System;
using System.Globalization;
using System.IO;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Desktop shell operations.
    /// </summary>
    public static class ShellUtils
    {
        /// <summary>
        /// Moves a file to the user's trash (freedesktop layout: ~/.local/share/Trash/files, with a
        /// .trashinfo record), so it can be restored.
        /// </summary>
        public static void Recycle(string path)
        {
            var fullPath = Path.GetFullPath(path);
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }

            var trash = Path.Combine(dataHome, "Trash");
            var filesDir = Directory.CreateDirectory(Path.Combine(trash, "files")).FullName;
            var infoDir = Directory.CreateDirectory(Path.Combine(trash, "info")).FullName;

            var name = Path.GetFileName(fullPath);
            var target = name;
            // Picks a free name, checking both files and folders: if photo.jpg is taken it tries
            // photo.2.jpg, then photo.3.jpg, and so on.
            for (var i = 2; File.Exists(Path.Combine(filesDir, target)) || Directory.Exists(Path.Combine(filesDir, target)); i++)
            {
                target = Path.GetFileNameWithoutExtension(name) + "." + i + Path.GetExtension(name);
            }

            // The info record is written before the move and is named after the chosen target plus
            // .trashinfo, which pairs it with the moved file.
            File.WriteAllText(Path.Combine(infoDir, target + ".trashinfo"),
                "[Trash Info]\nPath=" + Uri.EscapeUriString(fullPath) + "\nDeletionDate=" +
                DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "\n");
            File.Move(fullPath, Path.Combine(filesDir, target));
        }
    }
}
