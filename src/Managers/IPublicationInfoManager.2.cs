/*
 * Declares lookup of one publication info by PublicationID and enumeration of all of them.
 */
using System.Collections.Generic;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Shared;


namespace VELBELIO.Data.NextDB.Managers
{
    public interface IPublicationInfoManager
    {
        IPublicationInfo GetPublicationInfo(PublicationID id);
        IEnumerable<IPublicationInfo> EnumeratePublicationInfo();
    }
}
