using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Supplies note text for spell checking.
    /// </summary>
    public interface IExtendedDbNoteManager
    {
        /// <summary>
        /// Возвращет информацию для SpellCheck. Возвращет список Tuple&lt;ID, NoteText&gt;
        /// </summary>
        IList<Tuple<int, string>> GetNoteInfoForSpellCheck();
    }
}
