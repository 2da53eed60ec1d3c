/*
 * Declares MasterSource table queries beyond the generic provider: counts, all ids, sources
 * containing a media file, and spell-check text.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the MasterSource table.</summary>
    public interface IMasterSourceProvider : IDataObjectProvider
    {
        /// <summary>
        /// Overloads the inherited parameterless GetCount with a choice of the main database.
        /// </summary>
        long GetCount(bool useMainDb);
        IEnumerable<long> GetAllIDs();
        IList<long> GetAssociatedSourceObjectIDsWhichContainsMedia(int mediaFileId);
        IEnumerable<Tuple<long, string>> GetMasterSourceInfoForSpellCheck();
    }
}
