/*
 * Describes a stored publication: integer Category, Attributes and Context, a Type and Name, Xml
 * content, and read-only Size, CreateDate and ModifyDate.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbPublication.</summary>
    public interface IDbPublication : IDbDataObject
    {
        int Category { get; set; }
        string Type { get; set; }
        string Name { get; set; }
        int Attributes { get; set; }
        int Context { get; set; }
        int Size { get; }
        string Xml { get; set; }
        DateTime CreateDate { get; }
        DateTime ModifyDate { get; }
    }
}
