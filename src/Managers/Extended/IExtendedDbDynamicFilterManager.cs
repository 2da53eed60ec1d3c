/*
 * Extends the dynamic filter manager so that a filter's persons are read and written as pairs of
 * long values. The writer also takes a flag saying whether the filter is colored.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    public interface IExtendedDbDynamicFilterManager : IDbDynamicFilterManager
    {
        IEnumerable<Tuple<long, long>> GetFilterPersons(int filterID);

        void SetFilterPersons(int filterId, bool filterColored,
            IEnumerable<Tuple<long, long>> personsWithColorIndex);
    }
}
