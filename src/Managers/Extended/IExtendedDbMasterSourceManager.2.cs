using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Supplies master source titles for spell checking.
    /// </summary>
    public interface IExtendedDbMasterSourceManager
    {
        /// <summary>
        /// Возвращет информацию для SpellCheck. Возвращет список Tuple&lt;ID, Title&gt;
        /// </summary>
        IList<Tuple<int, string>> GetMasterSourceInfoForSpellCheck();
    }
}
