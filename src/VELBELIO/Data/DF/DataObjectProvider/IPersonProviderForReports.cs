using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Person rows prepared for reports, offered by person providers that support them.</summary>
    public interface IPersonProviderForReports
    {
        IEnumerable<IDataObject> GetAllPersonsForSurmaneReport();
        IEnumerable<IDataObject> GetAllPersonsForListOfIndividualsReport();
        IEnumerable<IDataObject> GetAllPersonsForDataErrorsReport();
        IEnumerable<IDataObject> GetAllPersonsForLdsSummaryReport();
    }
}
