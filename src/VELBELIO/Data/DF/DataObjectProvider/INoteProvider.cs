using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Note table.</summary>
    public interface INoteProvider : IDataObjectProvider
    {
        /// <summary>First note of the object with the category (or with none, when allowed); null when none.</summary>
        IDataObject GetFirstNoteWithCategory(int linkId, int linkTableId, string category, bool alsoTakeIntoAccountEmptyCategory);
        IEnumerable<Tuple<long, string>> GetNoteInfoForSpellCheck();
    }
}
