/*
 * Record of a named, typed dynamic filter rooted at a person, with up to four colors, a frozen
 * flag and a stored person result set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbDynamicFilter.</summary>
    public interface IDbDynamicFilter : IDbDataObject, IComparable
    {
        string Name { get; set; }
        DynamicFilterType Type { get; set; }
        int RootPersonID { get; set; }
        Color? Color1 { get; }
        Color? Color2 { get; }
        Color? Color3 { get; }
        Color? Color4 { get; }
        /// <summary>
        /// The four colors are read-only one by one; this method and the Colors setter change them.
        /// </summary>
        void SetSingleColor(Color? color);
        bool IsFrozen { get; set; }
        IEnumerable<Color> Colors { get; set; }
        IEnumerable<Tuple<long, long>> Persons { get; set; }
        bool ResultSetIsReady { get; set; }
    }
}
