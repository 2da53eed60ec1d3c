using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using MyFamily.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// This version is for the reporting section ONLY so when reporting was using velbelio.
    /// It uses the main database to share in the common velbelio memory layer.
    /// </summary>
    public interface IDbPersonManagerForReports 
    {
        /// <summary>
        /// Returns the people used by the surname report.
        /// </summary>
        IList<IDbPerson> GetAllPersonsForSurmaneReport();

        /// <summary>
        /// Returns the people used by the list-of-individuals report.
        /// </summary>
        IList<IDbPerson> GetAllPersonsForListOfIndividualsReport();

        /// <summary>
        /// Returns a list of all persons with Events that share a similar Type with PFF.DefaultAssociatedWithPerson.
        /// This should never be called with Person.AssociatedWitchPersont selected in the report.
        /// </summary>
        /// <returns></returns>
        IList<IDbPerson> GetAllPersonsForDataErrorsReport();
    }
}
