/*
 * Holds a master source's descriptive fields as plain settable properties, with no checks on any
 * value.
 */
namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Master source data exchanged with the host.</summary>
    public class MasterSourceData
    {
        public SourceID PID { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public string CallNumber { get; set; }

        public string Comment { get; set; }

        public string PublishDate { get; set; }

        public string PublisherLocation { get; set; }

        public string PublisherName { get; set; }

        /// <summary>
        /// Because this is nullable, null means no repository at all, which differs from a
        /// RepositoryID wrapping 0 whose IsValid is false.
        /// </summary>
        public RepositoryID? RepositoryID { get; set; }
    }
}
