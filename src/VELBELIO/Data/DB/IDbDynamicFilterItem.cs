/*
 * Describes a stored dynamic-filter item: integer link and order fields, its JSON and SQL text,
 * and a TableIDMask.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbDynamicFilterItem.</summary>
    public interface IDbDynamicFilterItem : IDbDataObject, IComparable
    {
        int FilterID { get; set; }
        string FilterItemJson { get; set; }
        string FilterItemSQL { get; set; }
        int OperationID { get; set; }
        int IncludeID { get; set; }
        int IncludeFilter { get; set; }
        int OrderNum { get; set; }
        int ParentItem { get; set; }
        /// <summary>
        /// One bit per table, as TableIDMask defines.
        /// </summary>
        TableIDMask TableIDMask { get; set; }
    }
}
