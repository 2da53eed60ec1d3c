using System.IO;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// Copies the tree's media files that lie outside its media directory into it and points their
    /// records at the copies, which the records then keep as "~\" paths.
    /// </summary>
    public class NextDbMediaConsolidator : IMediaConsolidator
    {
        private readonly IVelbelioDatabaseNext _db;

        public NextDbMediaConsolidator(IVelbelioDatabaseNext db)
        {
            _db = db;
        }

        public int Consolidate()
        {
            string mediaDirectory = _db.MediaDirectory;
            Directory.CreateDirectory(mediaDirectory);
            int copied = 0;
            foreach (var media in _db.DbMediaFileManager.GetAll())
            {
                if (media.IsFolder || media.IsInMediaDirectory || !File.Exists(media.FileName))
                    continue;
                // A name already taken in the media directory gets a number: "a (1).jpg".
                string name = Path.GetFileName(media.FileName);
                string target = Path.Combine(mediaDirectory, name);
                for (int i = 1; File.Exists(target); i++)
                    target = Path.Combine(mediaDirectory, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
                File.Copy(media.FileName, target);
                media.FileName = target;
                media.Save();
                copied++;
            }
            return copied;
        }
    }
}
