/*
 * Describes a stored note: a category, private flag and text, linked by LinkId and TableId, with
 * Attach taking any IDbDataObject.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbNote.</summary>
    public interface IDbNote : IDbDataObject, IDbLinkObject, IComparable
    {
        string Category { get; set; }
        bool Private { get; set; }
        string Text { get; set; }
        void Attach(IDbDataObject dataObject);
    }
}
