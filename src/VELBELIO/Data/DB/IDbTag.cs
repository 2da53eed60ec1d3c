/*
 * Describes a stored tag: a name, system and emphasis flags, and an optional colour and table ID
 * held as nullable ints.
 */
using System.Drawing;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbTag.</summary>
    public interface IDbTag : IDbDataObject
    {
        string Name { get; set; }
        bool IsSystem { get; set; }
        int? Color { get; set; }
        bool Emphasize { get; set; }
        int? TableId { get; set; }
    }
}
