using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Fact search and spell-check text for facts.
    /// </summary>
    public interface IExtendedDbFactManager
    {
        /// <summary>
        /// Поиск факта по регулярному выражению.
        /// </summary>
        /// <param name="regexp">Регулярное выражение.</param>
        /// <param name="startSearchingFromRowId">Стартовый ROWID.</param>
        /// <returns>Tuple&lt;Индекс в таблице, ROWID&gt;</returns>
        Tuple<int, int> FindFactsByRegexp(string regexp, int startSearchingFromRowId);

        /// <summary>
        /// Возвращет информацию для SpellCheck. Возвращет список Tuple&lt;ID, FactText&gt;
        /// </summary>
        IList<Tuple<int, string>> GetFactInfoForSpellCheck();
    }
}
