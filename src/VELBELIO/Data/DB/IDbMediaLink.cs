/*
 * Describes a stored link from a media file (MediaFileID) to the record named by LinkId and
 * TableId, with a FileOrder and dates.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbMediaLink.</summary>
    public interface IDbMediaLink : IDbDataObject, IDbLinkObject, IComparable, IDbSyncVersion
    {
        int MediaFileID { get; set; }
        int FileOrder { get; set; }
        DateTime CreateDate { get; set; }
        DateTime UpdateDate { get; set; }
    }
}
