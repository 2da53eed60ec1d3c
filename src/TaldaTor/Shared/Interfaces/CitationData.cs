/*
 * Carries one citation's fields as plain settable properties with no checks, so strings may be
 * null and IDs may be 0.
 */
namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Citation (Source row) data exchanged with the host.</summary>
    public class CitationData
    {
        public SourceID ID { get; set; }

        public SourceID PID { get; set; }

        public string CitationText { get; set; }

        public string Footnote { get; set; }

        public string Abbreviation { get; set; }

        public string Location { get; set; }

        public int? MasterSourceID { get; set; }

        /// <summary>
        /// Info is a flags value, so several AllowNo bits can be set at once; 0 sets none.
        /// </summary>
        public CitationInfo Info { get; set; }

        public string Url { get; set; }
    }
}
