/*
 * Declares one query that returns media as an integer and two strings each, for spell checking.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbMediaFileManager
    {
        IList<Tuple<int, string,string>> GetMediaInfoForSpellCheck();
    }
}
