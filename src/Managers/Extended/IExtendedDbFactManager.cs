/*
 * Declares a regular-expression fact search that starts from a given row id and returns a pair of
 * ints, plus a fact list for spell checking.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbFactManager
    {
        Tuple<int, int> FindFactsByRegexp(string regexp, int startSearchingFromRowId);
        IList<Tuple<int,string>> GetFactInfoForSpellCheck();
    }
}
