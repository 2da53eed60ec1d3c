/*
 * Describes a stored web link: a title and URL, linked by LinkId and TableId.
 */
namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbWebLink.</summary>
    public interface IDbWebLink : IDbDataObject, IDbLinkObject
    {
        string Title { get; set; }
        string Url { get; set; }
        void Attach(IDbDataObject dataObject);
    }
}
