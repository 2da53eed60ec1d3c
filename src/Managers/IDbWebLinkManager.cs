/*
 * Declares the web link manager. It covers creation for a data object, lookup, saving, removal,
 * filling from WebLinkData, and listing per object or in total, with a provider and a save event.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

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

        /// <summary>
        /// Unlike the task manager, this interface declares no creator that works without a data
        /// object.
        /// </summary>
        IDbWebLink CreateWebLink(IDbDataObject dataObject);

        /// <summary>
        /// Returns the filled link, like the task initializer.
        /// </summary>
        IDbWebLink InitializeDbWebLinkWithWebLinkData(IDbWebLink dest, WebLinkData src);
        IList<IDbWebLink> GetWebLinks(IDbDataObject dataObject);
        IList<IDbWebLink> GetAll();
        IEnumerator<IDbWebLink> EnumerateAllObjects();
    }
}
