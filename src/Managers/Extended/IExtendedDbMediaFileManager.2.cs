using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Supplies media titles and descriptions for spell checking.
    /// </summary>
    public interface IExtendedDbMediaFileManager
    {
        /// <summary>
        /// Возвращет информацию для SpellCheck. Возвращет список Tuple&lt;ID, Title, Description&gt;
        /// </summary>
        IList<Tuple<int, string, string>> GetMediaInfoForSpellCheck();
    }
}
