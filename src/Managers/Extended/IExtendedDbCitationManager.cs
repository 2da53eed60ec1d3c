/*
 * Declares one query that returns each citation as an integer and four strings, gathered for spell
 * checking.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbCitationManager
    {
        IList<Tuple<int,string,string,string,string>> GetCitationInfoForSpellCheck();
    }
}
