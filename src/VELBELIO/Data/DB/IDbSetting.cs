/*
 * Describes a stored setting whose read-only Name pairs with a value settable as a string or an
 * int.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbSetting.</summary>
    public interface IDbSetting : IDbDataObject, IComparable
    {
        string Name { get; }
        string Value { get; set; }
        int IntValue { get; set; }
    }
}
