/*
 * Describes a stored history entry: a read-only date, an action title and description, and the
 * integer ID and type of the changed object.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbHistoryList.</summary>
    public interface IDbHistoryList : IDbDataObject, IComparable
    {
        DateTime HistoryDate { get; }
        string ActionTitle { get; set; }
        string ActionDescription { get; set; }
        int ChangedObjectID { get; set; }
        int ChangedObjectType { get; set; }
    }
}
