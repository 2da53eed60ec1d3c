/*
 * Declares attaching and detaching tags on data objects, and queries for the objects that carry a
 * tag, narrowed by a metadata prototype.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbTagLinkManager : IDbDataManager
    {
        ICategoryLinkProvider TagLinkProvider { get; }

        void AttachTag(IDbDataObject dbObj, IDbTag tag);
        void DetachTag(IDbDataObject dbObj, IDbTag tag);
        bool HasAssociatedObject(IDbTag tag);
        /// <summary>
        /// T has no constraint, so the caller chooses the element type of the returned list.
        /// </summary>
        IList<T> GetAssociatedObjects<T>(IDbTag tag, IDbDataObjectMetaData prototype);
        bool IsIdPresentAmongAssociatedObjects(IDbTag tag, IDbDataObjectMetaData prototype, int objectID);
        IEnumerator<IDbTagLink> EnumerateAllObjects();
    }
}
