/*
 * Declares the tag link manager. It attaches and detaches tags on data objects and queries which
 * objects a tag is linked to.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbTagLinkManager : IDbDataManager
    {
        ICategoryLinkProvider TagLinkProvider { get; }

        void AttachTag(IDbDataObject dbObj, IDbTag tag);
        void DetachTag(IDbDataObject dbObj, IDbTag tag);
        bool HasAssociatedObject(IDbTag tag);
        /// <summary>
        /// The caller picks the result type T and passes prototype as metadata for the kind of
        /// object. The next method checks a single objectID against the same set.
        /// </summary>
        IList<T> GetAssociatedObjects<T>(IDbTag tag, IDbDataObjectMetaData prototype) ;
        bool IsIdPresentAmongAssociatedObjects(IDbTag tag, IDbDataObjectMetaData prototype, int objectID) ;

        IEnumerator<IDbTagLink> EnumerateAllObjects();
    }
}
