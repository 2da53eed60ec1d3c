/*
 * Declares lookup of short publication info by id, enumeration of all of it, and a type string for
 * each id.
 */
using System.Collections.Generic;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IPublicationInfoManager
    {
        IPublicationShortInfo GetPublicationShortInfo(PublicationID id);
        IEnumerable<IPublicationShortInfo> EnumeratePublicationShortInfo();
        string GetType(PublicationID id);
    }
}
