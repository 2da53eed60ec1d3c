/*
 * Declares one query that returns place names as a list of strings.
 */
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbPlaceManager
    {
        IList<string> GetAllPlaceNames();
    }
}
