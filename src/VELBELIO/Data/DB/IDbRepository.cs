/*
 * Describes a stored repository: its name and contact details as strings, and the master sources
 * tied to it.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbRepository.</summary>
    public interface IDbRepository : IDbDataObject, IComparable
    {
        string Name { get; set; }
        string Contact { get; set; }
        string Address { get; set; }
        string Phone { get; set; }
        string Email { get; set; }
        IList<IDbMasterSource> AssociatedMasterSources { get; }
    }
}
