/*
 * Declares four report-specific queries, each returning a full list of person objects for one kind
 * of report.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPersonManagerForReports
    {
        IList<IDbPerson> GetAllPersonsForSurmaneReport();
        IList<IDbPerson> GetAllPersonsForListOfIndividualsReport();
        IList<IDbPerson> GetAllPersonsForDataErrorsReport();
        IList<IDbPerson> GetAllPersonsForLdsSummaryReport();
    }
}
