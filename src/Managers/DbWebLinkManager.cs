/*
 * Manages web link records over a web link provider and wraps each raw object in a NextDbWebLink
 * bound to this manager. A link belongs to another object through that object's ID and its table's
 * LinkTableID. WebLinkData and IDbWebLink are converted in both directions. WebLinkSaved fires
 * after the base OnSaved handling.
 */
using System;
using System.Collections.Generic;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Events;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Utils;

using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbWebLinkManager : DbDataManager, IDbWebLinkManager
    {
        private IWebLinkProvider _webLinkProvider;
        public DbWebLinkManager(IVelbelioDatabaseNext nextDB, IWebLinkProvider webLinkProvider) : base(nextDB)
        {
            _webLinkProvider = webLinkProvider;

            // The builder is created for DbWebLinkManager and is assigned before OnProviderSetup
            // runs.
            HistoryCommandDescriptionBuilder = ((IVelbelioHistoryCommandDescBuilderFactory)nextDB).CreateBuilderForManager<DbWebLinkManager>();
            OnProviderSetup(_webLinkProvider);
        }

        public event EventHandler<DataEventArgs> WebLinkSaved;

        #region Properties

        protected override IDataObjectProvider DataProvider => WebLinkProvider;

        public IWebLinkProvider WebLinkProvider => _webLinkProvider;

        protected override IDbDataObjectMetaData MetaData => NextDbUtil.WebLink;

        /// <summary>
        /// A WebLinkSaved subscriber alone is enough to make this true.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled => base.HaveOnSavedToBeCalled || WebLinkSaved != null;

        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }
        #endregion

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);

            WebLinkSaved?.Invoke(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido) => CreateDbDataObjectImpl(ido);

        private NextDbWebLink CreateDbDataObjectImpl(IDataObject ido) => new NextDbWebLink(ido, this);

        #region IDbWebLinkManager

        public IDbWebLink Get(int id) => (IDbWebLink)GetDataObject(id);

        public IDbWebLink InsertObject(object[] data) => (IDbWebLink)InsertDataObject(data);

        public bool SaveObject(IDbWebLink dbDO) => SaveDataObject(dbDO);

        public bool RemoveObject(IDbWebLink dbDO) => RemoveDataObject(dbDO);

        /// <summary>
        /// Maps Name to Title and URL to Url, then calls Save so the change persists before dest is
        /// returned.
        /// </summary>
        public IDbWebLink InitializeDbWebLinkWithWebLinkData(IDbWebLink dest, WebLinkData src)
        {
            dest.Title = src.Name;
            dest.Url = src.URL;

            dest.Save();
            return dest;
        }

        /// <summary>
        /// Static reverse mapping that does not save. It copies Title back to Name and Url back to
        /// URL.
        /// </summary>
        public static WebLinkData InitializeWebLinkDataWithDbWebLink(WebLinkData dest, IDbWebLink src)
        {
            dest.Name   = src.Title;
            dest.URL    = src.Url;
            return dest;
        }


        /// <summary>
        /// Returns null for a null object. Otherwise the two null slots leave the title and URL
        /// empty until they are set, and both timestamp slots share the same UTC instant.
        /// </summary>
        public IDbWebLink CreateWebLink(IDbDataObject dataObject)
        {
            if (dataObject != null)
            {
                var now = DateTimeProvider.Instance.CurrentUTC;
                var data = new object[] { 0, dataObject.ID, dataObject.Table.LinkTableID, null, null, now, now, NextDB.SyncVersionManager.Version, string.Empty};
                return CreateAndInsertDataObject<IDbWebLink>(data);
            }
            return null;
        }

        /// <summary>
        /// A null dataObject throws when its ID is read, unlike CreateWebLink, which returns null.
        /// </summary>
        public IList<IDbWebLink> GetWebLinks(IDbDataObject dataObject) => GetWebLinks(dataObject.ID, dataObject.Table.LinkTableID);
        
        protected IList<IDbWebLink> GetWebLinks(int objId, int linkTableId)
        {
            return GetAll<IDbWebLink>(new KeyValuePair<string, object>("LinkID", objId), new KeyValuePair<string, object>("LinkTableID", linkTableId));
        }

        public IList<IDbWebLink> GetAll()
        {
            return GetAll<IDbWebLink>();
        }

        /// <summary>
        /// Builds NextDbWebLink objects directly through CreateDbDataObjectImpl for each provider
        /// item.
        /// </summary>
        public IEnumerator<IDbWebLink> EnumerateAllObjects() => new DbObjectsEnumerator<IDbWebLink>(DataProvider.EnumerateAllObjects().GetEnumerator(), CreateDbDataObjectImpl);

        #endregion
    }
}
