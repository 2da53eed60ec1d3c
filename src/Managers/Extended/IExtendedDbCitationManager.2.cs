using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Supplies citation text for spell checking.
    /// </summary>
    public interface IExtendedDbCitationManager
    {
        /// <summary>
        /// Возвращет информацию для SpellCheck. Возвращет список Tuple&lt;ID, SourceTitle, FullCitation, SQL_fields, SQL_data&gt;
        /// </summary>
        IList<Tuple<int, string, string, string, string>> GetCitationInfoForSpellCheck();
    }
}
