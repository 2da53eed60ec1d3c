/*
 * Manages publication records through DbDataManager, backed by the injected publication provider,
 * the publication metadata and NextDbPublication wrappers, and raises PublicationSaved after the
 * base save notification. New publications are inserted from a positional value array holding zero
 * and empty-string defaults, the current UTC time and the sync version. Two mapping methods copy
 * fields between an IDbPublication and a PublicationData, casting between integers and the
 * publication enums and ID type; the method that fills the stored record also saves it. The
 * explicit IPublicationInfoManager members read only selected columns to build short info records
 * or to fetch a type.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;
using System.Xml;


namespace VELBELIO.Data.NextDB.Managers
{
    public class DbPublicationManager : DbDataManager, IDbPublicationManager, IPublicationInfoManager
    {
        /// <summary>
        /// Set once in the constructor and exposed through PublicationProvider and DataProvider.
        /// </summary>
        private IPublicationProvider _publicationProvider;

        /// <summary>
        /// <see cref="IDbPublicationManager.PublicationSaved"/>
        /// </summary>
        public event EventHandler<DataEventArgs> PublicationSaved;

        /// <summary>
        /// <param name="nextDB">Reference to the NextDB (usually the database provider)</param>
        /// <param name="publicationProvider">Data object provider necessary for initialization</param>
        /// <exception cref="ArgumentNullException">The exception will be thrown if publicationProvider is null</exception>
        /// </summary>
        public DbPublicationManager(IVelbelioDatabaseNext nextDB, IPublicationProvider publicationProvider)
            : base(nextDB)
        {
            // Assigned before OnProviderSetup is called, so DataProvider already returns it at
            // that point.
            _publicationProvider = publicationProvider;
            OnProviderSetup(_publicationProvider);
        }
        public IPublicationProvider PublicationProvider
        {
            get { return _publicationProvider; }
        }

        #region DbDataManager methods overriding
        protected override IDataObjectProvider DataProvider
        {
            get { return PublicationProvider; }
        }

        protected override VELBELIO.Data.DB.IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Publication; }
        }

        protected override bool HaveOnSavedToBeCalled
        {
            // True when the base already needs OnSaved or PublicationSaved has subscribers.
            get { return base.HaveOnSavedToBeCalled || PublicationSaved != null; }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // Copying the delegate to a local before the null check means a subscriber removed on
            // another thread cannot make it null between the test and the call.
            var handler = PublicationSaved;
            if (handler != null)
                handler(this, e);
        }

        protected override VELBELIO.Data.DB.IDbDataObject CreateDbDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Typed factory behind CreateDbDataObject and EnumerateAllObjects; each call builds a new
        /// NextDbPublication bound to this manager.
        /// </summary>
        private NextDbPublication CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbPublication(ido, this);
        }
        #endregion

        /// <summary>
        /// <see cref="IDbPublicationManager.GetObject"/>
        /// </summary>
        public VELBELIO.Data.DB.IDbPublication Get(int id)
        {
            return (VELBELIO.Data.DB.IDbPublication)GetDataObject(id);
        }

        /// <summary>
        /// <see cref="IDbPublicationManager.InsertObject"/>
        /// </summary>
        public VELBELIO.Data.DB.IDbPublication InsertObject(object[] data)
        {
            return (VELBELIO.Data.DB.IDbPublication)InsertDataObject(data);
        }

        /// <summary>
        /// <see cref="IDbPublicationManager.SaveObject"/>
        /// </summary>
        public bool SaveObject(VELBELIO.Data.DB.IDbPublication dbDO)
        {
            return SaveDataObject(dbDO);
        }
        
        /// <summary>
        /// <see cref="IDbPublicationManager.RemoveObject"/>
        /// </summary>
        public bool RemoveObject(VELBELIO.Data.DB.IDbPublication dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// <see cref="IDbPublicationManager.CreatePublication"/>
        /// </summary>
        public VELBELIO.Data.DB.IDbPublication CreatePublication()
        {
            DateTime now = DateTimeProvider.Instance.CurrentUTC;

            // The values are positional, so they must follow the provider's column order; the
            // inline comments mark Context, Name, Category and Type, and the two time slots get
            // the same UTC reading.
            object[] data = new object[] { 
                                      0, 0, string.Empty/*Context*/, string.Empty/*Name*/, 0/*Category*/, 0,
                                      0, string.Empty/*Type*/, now, now, NextDB.SyncVersionManager.Version, string.Empty
                                  };

            return CreateAndInsertDataObject<VELBELIO.Data.DB.IDbPublication>(data);
        }

        /// <summary>
        /// <see cref="IDbPublicationManager.InitializeDbPublicationWithPublicationData"/>
        /// </summary>
        public VELBELIO.Data.DB.IDbPublication InitializeDbPublicationWithPublicationData(VELBELIO.Data.DB.IDbPublication dest, PublicationData src)
        {
            // The enum-backed attributes and category are stored as their integer values.
            dest.Attributes = (int)(src.Attributes);
            dest.Category = (int)(src.Category);
            dest.Context = src.Context;
            dest.Name = src.Name;
            dest.Type = src.Type;
            dest.Xml = src.Xml;
            // Persists the destination right away, so this call writes to the store, then returns
            // the same instance.
            dest.Save();

            return dest;
        }

        /// <summary>
        /// <see cref="IDbPublicationManager.InitializePublicationDataWithDbPublication"/>
        /// </summary>
        public static PublicationData InitializePublicationDataWithDbPublication(PublicationData dest, VELBELIO.Data.DB.IDbPublication src)
        {
            // The reverse mapping casts stored integers back to PublicationAttributes,
            // PublicationCategory and PublicationID, and it also copies the ID and both dates,
            // which the forward mapping leaves untouched; nothing is saved here.
            dest.Attributes = (PublicationAttributes)(src.Attributes);
            dest.Category = (PublicationCategory)(src.Category);
            dest.Context = src.Context;
            dest.ID = (PublicationID)(src.ID);
            dest.ModifyDate = src.ModifyDate;
            dest.CreateDate = src.CreateDate;
            dest.Name = src.Name;
            dest.Type = src.Type;
            dest.Xml = src.Xml;

            return dest;
        }

        public int? GetPublicationWithName(string origName)
        {
            int? id = null;

            // The provider returns the ID as a long; a null result stays null, and otherwise the
            // value is cast down to int.
            long? pubId = PublicationProvider.FindByName(origName);
            if (pubId != null)
            {
                id = (int)pubId.Value;
            }

            return id;
        }

        public IList<VELBELIO.Data.DB.IDbPublication> GetAll()
        {
            return GetAll<VELBELIO.Data.DB.IDbPublication>();
        }

        public IEnumerator<VELBELIO.Data.DB.IDbPublication> EnumerateAllObjects()
        {
            // Returns an enumerator rather than an enumerable, wrapping the provider's enumerator
            // and turning each raw object into a new NextDbPublication through
            // CreateDbDataObjectImpl instead of the base Get.
            return new DbObjectsEnumerator<VELBELIO.Data.DB.IDbPublication>(DataProvider.EnumerateAllObjects().GetEnumerator(),
                                                                       CreateDbDataObjectImpl);
        }

        IEnumerable<IPublicationShortInfo> IPublicationInfoManager.EnumeratePublicationShortInfo()
        {
            // Reads only the short-info columns and yields one short-info record per raw object as
            // the caller iterates.
            foreach (IDataObject obj in DataProvider.EnumerateAllObjects(false, NextDbPublication.PublicationShortInfoColumns))
            {
                yield return NextDbPublication.CreatePublicationShortInfo(obj);
            }
        }

        IPublicationShortInfo IPublicationInfoManager.GetPublicationShortInfo(PublicationID id)
        {
            // Fetches only the short-info column array for this ID before building the record.
            return NextDbPublication.CreatePublicationShortInfo(
                    DataProvider.GetObject((int)id, NextDbPublication.PublicationShortInfoColumnsArray));
        }

        string IPublicationInfoManager.GetType(PublicationID id)
        {
            // Requests just the ID and Type columns; a missing object or a non-string Type value
            // gives null.
            IDataObject ido = DataProvider.GetObject((int)id, new string[] { PublicationContract.ID, PublicationContract.Type });
            return ido?.Fields[PublicationContract.Type] as string;

        }
    }
}
