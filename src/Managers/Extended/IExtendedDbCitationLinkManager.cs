using VELBELIO.Data.DB;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Because sourceLink is a ref parameter, the caller's variable must be definitely assigned
    /// before the call, for example to null.
    /// </summary>
    public interface IExtendedDbCitationLinkManager
    {
        /// <summary>
        /// Add source to all data object relations if not exist
        /// </summary>
        /// <param name="dataObject">Data object</param>
        /// <param name="source">Added citation</param>
        /// <param name="sourceLink">Created SourceLink</param>
        /// <param name="isSource">True - source, false - citation</param>
        /// <returns>true - relation created, false - relation already exist</returns>
        bool AddUniqSource(IDbDataObject dataObject, IDbSource source, ref IDbSourceLink sourceLink, bool? isSource);
    }
}
