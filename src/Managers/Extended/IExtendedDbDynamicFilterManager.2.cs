/*
 * Extends the dynamic filter manager to read and write a filter's persons as pairs of long values.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbDynamicFilterManager : IDbDynamicFilterManager
    {
        IEnumerable<Tuple<long, long>> GetFilterPersons(int filterID);
        void SetFilterPersons(int filterId, bool filterColored, IEnumerable<Tuple<long, long>> personsWithColorIndex);
    }
}
