/*
 * Declares one query that returns tasks as pairs of an integer and a string, for spell checking.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbTaskManager
    {
        IList<Tuple<int, string>> GetTaskInfoForSpellCheck();
    }
}
