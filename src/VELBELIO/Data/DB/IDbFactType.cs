/*
 * Describes a stored fact type: a full and short name, an abbreviation, a tag, a sentence format
 * and an integer FactClass.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbFactType.</summary>
    public interface IDbFactType : IDbDataObject, IComparable
    {
        string Name { get; set; }
        string ShortName { get; set; }
        string Abbreviation { get; set; }
        int FactClass { get; set; }
        string Tag { get; set; }
        string SentenceFormat { get; set; }
    }
}
