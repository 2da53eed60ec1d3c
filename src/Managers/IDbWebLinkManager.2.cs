/*
 * Declares web link storage: lookup, insertion, save and removal by id, creation for a data
 * object, and initialization from WebLinkData. Links can be listed for one data object or all
 * together. WebLinkSaved notifies subscribers.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbWebLinkManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> WebLinkSaved;
        IWebLinkProvider WebLinkProvider { get; }

        IDbWebLink Get(int id);
        IDbWebLink InsertObject(object[] data);
        bool SaveObject(IDbWebLink dbDO);
        bool RemoveObject(IDbWebLink dbDO);

        IDbWebLink CreateWebLink(IDbDataObject dataObject);
        /// <summary>
        /// Takes the target as dest and also returns an IDbWebLink, so the call can be used inline.
        /// </summary>
        IDbWebLink InitializeDbWebLinkWithWebLinkData(IDbWebLink dest, WebLinkData src);
        IList<IDbWebLink> GetWebLinks(IDbDataObject dataObject);
        IList<IDbWebLink> GetAll();

        IEnumerator<IDbWebLink> EnumerateAllObjects();
    }
}
