using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// A record that counts the sources cited for it.
    /// </summary>
    public interface IDbSourceCounter
    {
        int SourceCount { get; set; }

        IList<IDbSourceCounter> UpLinkedSourceCounterObjects { get; }
    }
}
