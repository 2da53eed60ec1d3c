using System;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbTaskManager
    {
        /// <summary>
        /// Возвращет информацию для SpellCheck. Возвращет список Tuple&lt;ID, TaskText&gt;
        /// </summary>
        IList<Tuple<int, string>> GetTaskInfoForSpellCheck();
    }
}
