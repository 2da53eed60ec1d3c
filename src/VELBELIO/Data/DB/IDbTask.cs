/*
 * Describes a stored task: priority, create and due dates with a flag for whether the due date
 * applies, a complete flag, text and a system flag.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbTask.</summary>
    public interface IDbTask : IDbDataObject, IDbLinkObject, IComparable
    {
        int Priority { get; set; }
        DateTime CreateDate { get; set; }
        DateTime DueDate { get; set; }
        bool HasDueDate { get; set; }
        bool Complete { get; set; }
        string Text { get; set; }
        bool SystemTask { get; set; }
        void Attach(IDbDataObject dataObject);
    }
}
