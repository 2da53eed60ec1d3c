/*
 * Manages web links. Each row is tied to one object through the object's ID and LinkTableID, which
 * CreateWebLink writes and GetWebLinks queries. Two mapping methods move the title and URL between
 * IDbWebLink and WebLinkData, and the instance method also saves the result. Typed get, insert,
 * save and remove calls pass through to the base manager, and WebLinkSaved is raised after the
 * base save handling.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbWebLinkManager : DbDataManager, IDbWebLinkManager
    {
        IWebLinkProvider _webLinkProvider;

        public DbWebLinkManager(IVelbelioDatabaseNext nextDB, IWebLinkProvider webLinkProvider)
            : base(nextDB)
        {
            _webLinkProvider = webLinkProvider;
        }

        protected override VELBELIO.Data.DF.DataObjectProvider.IDataObjectProvider DataProvider
        {
            get { return WebLinkProvider; }
        }

        public VELBELIO.Data.DF.DataObjectProvider.IWebLinkProvider WebLinkProvider
        {
            get { return _webLinkProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.WebLink; }
        }

        public event EventHandler<DataEventArgs> WebLinkSaved;
        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                // A subscriber to WebLinkSaved is enough on its own to make the base call OnSaved.
                return base.HaveOnSavedToBeCalled || WebLinkSaved != null;
            }
        }
        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The base handling runs first, and the local copy keeps the delegate from turning
            // null between the check and the call.
            EventHandler<DataEventArgs> h = WebLinkSaved;
            if (h != null)
                h(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        NextDbWebLink CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbWebLink(ido, this);
        }

        public IDbWebLink Get(int id)
        {
            return (IDbWebLink)GetDataObject(id);
        }

        public IDbWebLink InsertObject(object[] data)
        {
            return (IDbWebLink)InsertDataObject(data);
        }

        public bool SaveObject(IDbWebLink dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbWebLink dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public IDbWebLink InitializeDbWebLinkWithWebLinkData(IDbWebLink dest, WebLinkData src)
        {
            // WebLinkData's Name maps to Title and URL maps to Url. Save writes the change to
            // storage before dest is returned.
            dest.Title = src.Name;
            dest.Url = src.URL;
            dest.Save();
            return dest;
        }

        /// <summary>
        /// This static reverse mapping only reads src and saves nothing.
        /// </summary>
        public static WebLinkData InitializeWebLinkDataWithDbWebLink(WebLinkData dest, IDbWebLink src)
        {
            dest.Name = src.Title;
            dest.URL = src.Url;
            return dest;
        }

        public IDbWebLink CreateWebLink(IDbDataObject dataObject)
        {
            if (dataObject != null)
            {
                // The object's ID and LinkTableID fill the second and third slots, and the next
                // two slots are null. Both timestamps take the current UTC time.
                object[] data = new object[] { 0, dataObject.ID, dataObject.Table.LinkTableID, null, null, DateTimeProvider.Instance.CurrentUTC, DateTimeProvider.Instance.CurrentUTC, string.Empty };
                return CreateAndInsertDataObject<IDbWebLink>(data);
            }
            // A null object gives null and no row is inserted.
            return null;
        }

        public IList<IDbWebLink> GetWebLinks(IDbDataObject dataObject)
        {
            // dataObject must not be null. Its ID and its table's LinkTableID form the lookup
            // pair.
            return GetWebLinks(dataObject.ID, dataObject.Table.LinkTableID);
        }

        protected IList<IDbWebLink> GetWebLinks(int objId, int linkTableId)
        {
            KeyValuePair<string, object>[] query = 
            { 
                new KeyValuePair<string, object>("LinkID", objId),
                new KeyValuePair<string, object>("LinkTableID", linkTableId),
            };
            // A web link is returned only when both LinkID and LinkTableID match exactly.
            return GetAll<IDbWebLink>(query);
        }

        public new IList<IDbWebLink> GetAll()
        {
            return base.GetAll<IDbWebLink>();
        }

        public new IEnumerator<IDbWebLink> EnumerateAllObjects()
        {
            // Each provider row is wrapped as a NextDbWebLink only when the enumerator reaches it.
            return new DbObjectsEnumerator<IDbWebLink>(DataProvider.EnumerateAllObjects().GetEnumerator(), CreateDbDataObjectImpl);
        }
    }
}
