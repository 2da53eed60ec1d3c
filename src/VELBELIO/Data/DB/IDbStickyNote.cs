/*
 * Describes a stored sticky note with an optional PersonID, creator and author details, hint, like
 * and deleted flags, and a ProcessingStatus from VELBELIO.Data.NextDB.
 */
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbStickyNote.</summary>
    public interface IDbStickyNote : IDbDataObject
    {
        long? PersonID { get; set; }
        string PersonName { get; set; }
        string NoteID { get; set; }
        string Text { get; set; }
        string CreatorEmail { get; set; }
        string CreatorAlias { get; set; }
        bool IsHint { get; set; }
        ProcessingStatus ProcessingStatus { get; set; }
        bool IsLiked { get; set; }
        string AuthorID { get; set; }
        long? AuthorPersonID { get; set; }
        bool IsDeleted { get; set; }
    }
}
