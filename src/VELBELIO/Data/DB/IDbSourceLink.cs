/*
 * Describes a stored link from a source (SourceID) to the record named by LinkId and TableId, with
 * an integer star rating, nullable quality flags and a justification.
 */
namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbSourceLink.</summary>
    public interface IDbSourceLink : IDbDataObject, IDbLinkObject
    {
        int SourceID { get; set; }
        string ExternalID { get; set; }
        bool IsSource { get; set; }
        int Stars { get; set; }
        bool? Source { get; set; }
        bool? Clarity { get; set; }
        bool? Information { get; set; }
        bool? Evidence { get; set; }
        bool Calculated { get; set; }
        string Justification { get; set; }
        IDbFact AssociatedFact { get; }
        int AssociatedFactID { get; }
    }
}
