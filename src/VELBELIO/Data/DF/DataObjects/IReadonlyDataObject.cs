using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjects
{
    /// <summary>
    /// Read-only view of a row: its ID and its values by column name.
    /// </summary>
    public interface IReadonlyDataObject
    {
        long ID { get; }

        /// <summary>
        /// A new dictionary of the row's values by column name.
        /// </summary>
        IDictionary<string, object> AsDictionary();
    }
}
