// Stand-in for the outside person-model library: plain data filled by the caller.
namespace Ancestry.PersonModel
{
    /// <summary>A citation of a source.</summary>
    public class Citation
    {
        public GID Gid { get; set; }
        public GID SourceGid { get; set; }
        public UpdateStateEnum? UpdateState { get; set; }
        public string Title { get; set; }
        public string OtherInfo { get; set; }
        public string WebAddress { get; set; }
        public string Transcription { get; set; }
    }

    /// <summary>A source that citations cite.</summary>
    public class CitationSource
    {
        public GID Gid { get; set; }
        public UpdateStateEnum? UpdateState { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string CallNumber { get; set; }
        public string Note { get; set; }
        public string PublishDate { get; set; }
        public string PublishLocation { get; set; }
        public string Publisher { get; set; }
    }

    /// <summary>A media item of the container.</summary>
    public class Media
    {
        public UpdateStateEnum? UpdateState { get; set; }
    }
}
