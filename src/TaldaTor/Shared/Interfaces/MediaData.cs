/*
 * Carries one media file's fields between the host and this code, including an in-memory
 * thumbnail, with no checks on any value.
 */
using System.Drawing;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Media file data exchanged with the host.</summary>
    public class MediaData
    {
        public int ID { get; set; }

        public MediaID PID { get; set; }

        public string Filename { get; set; }

        public string Caption { get; set; }

        public string Date { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Image is disposable; this class only holds the reference and never disposes it.
        /// </summary>
        public Image Thumbnail { get; set; }

        public string FileHash { get; set; }

        /// <summary>Stored in MediaFile.Type.</summary>
        public long FileType { get; set; }

        public int ParentID { get; set; }
    }
}
