/*
 * Manages publication records. It wraps raw provider objects as NextDbPublication and raises
 * PublicationSaved after the base save handling. New publications are inserted from a positional
 * array of defaults. Two mapping methods copy fields between the database object and a
 * PublicationData value; only the copy into the database object saves. The IPublicationInfoManager
 * members read only the publication info columns, both when enumerating and when fetching one ID,
 * instead of loading full records.
 */
using System;
using System.Collections.Generic;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;

using TaldaTor.Shared.Interfaces;

using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbPublicationManager : DbDataManager, IDbPublicationManager, IPublicationInfoManager
    {
        private IPublicationProvider _publicationProvider;

        public DbPublicationManager(IVelbelioDatabaseNext nextDB, IPublicationProvider publicationProvider)
            : base(nextDB)
        {
            _publicationProvider = publicationProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return PublicationProvider; }
        }

        public IPublicationProvider PublicationProvider
        {
            get { return _publicationProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Publication; }
        }

        /// <summary>
        /// Requests OnSaved when the base class needs it or PublicationSaved has a subscriber.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                return (base.HaveOnSavedToBeCalled || (PublicationSaved != null));
            }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);

            // Reads the event into a local so the null check and the call see the same delegate.
            var save = PublicationSaved;

            if (save != null)
            {
                save(this, e);
            }
        }
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbPublication CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbPublication(ido, this);
        }

        #region IDbPublicationManager Members

        public IDbPublication Get(int id)
        {
            return (IDbPublication)base.GetDataObject(id);
        }

        public IDbPublication InsertObject(object[] data)
        {
            return (IDbPublication)base.InsertDataObject(data);
        }

        public bool SaveObject(IDbPublication dbDO)
        {
            return base.SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbPublication dbDO)
        {
            return base.RemoveDataObject(dbDO);
        }

        public event EventHandler<DataEventArgs> PublicationSaved;

        public IDbPublication CreatePublication()
        {
            // The array is positional, so its order must match the publication columns the insert
            // expects; the trailing comments name each slot. ID, attributes, category, type and
            // count start at 0, text fields are empty, and both dates take the current UTC time.
            object[] initialValues = new object[]
            {
                0,                 //ID
                0,                 // Attributes
                string.Empty,      // Context
                string.Empty,      // Name
                0,                 // PublicationCategoryID
                0,                 // PublicationTypeID
                0,                 // PublishCount
                string.Empty,      // PublicationXMLFields
                DateTimeProvider.Instance.CurrentUTC, //CreateDate 
                DateTimeProvider.Instance.CurrentUTC, //ModifyDate 
                string.Empty,                         // UID
            };

            return CreateAndInsertDataObject<IDbPublication>(initialValues);
        }

        /// <summary>
        /// Copies the editable fields from src, turning the Attributes and Category enums into
        /// ints, then saves dest, so calling this persists the change. ID and dates are left as the
        /// record already has them.
        /// </summary>
        public IDbPublication InitializeDbPublicationWithPublicationData(IDbPublication dest, PublicationData src)
        {
            dest.Attributes = (int)src.Attributes;
            dest.Category = (int)src.Category;
            dest.Context = src.Context;
            dest.Name = src.Name;
            dest.Type = src.Type;
            dest.Xml = src.Xml;
            dest.Save();

            return dest;
        }

        /// <summary>
        /// The reverse mapping. It casts the stored ints back to PublicationAttributes,
        /// PublicationCategory and PublicationID and also copies ID and both dates. Nothing is
        /// saved. Being static, it needs no manager instance.
        /// </summary>
        public static PublicationData InitializePublicationDataWithDbPublication(PublicationData dest, IDbPublication src)
        {
            dest.Attributes = (PublicationAttributes)src.Attributes;
            dest.Category = (PublicationCategory)src.Category;
            dest.Context = src.Context;
            dest.ID = (PublicationID)src.ID;
            dest.ModifyDate = src.ModifyDate;
            dest.CreateDate = src.CreateDate;
            dest.Name = src.Name;
            dest.Type = src.Type;
            dest.Xml = src.Xml;

            return dest;
        }

        public int? GetPublicationWithName(string origName)
        {
            int? pubId = null;
            // The provider returns a long ID, or null when nothing matches. A found ID is narrowed
            // to int; null stays null.
            long? id = _publicationProvider.FindByName(origName);
            if (id != null)
            {
                pubId = (int)id.Value;
            }
            return pubId;
        }

        public IList<IDbPublication> GetAll()
        {
            return base.GetAll<IDbPublication>();
        }

        public IEnumerator<IDbPublication> EnumerateAllObjects()
        {
            // Returns an enumerator rather than an enumerable. Each raw item is wrapped by
            // CreateDbDataObjectImpl as iteration reaches it.
            return new DbObjectsEnumerator<IDbPublication>(DataProvider.EnumerateAllObjects(false).GetEnumerator(), CreateDbDataObjectImpl);
        }

        IEnumerable<IPublicationInfo> IPublicationInfoManager.EnumeratePublicationInfo()
        {
            // This iterator runs lazily, fetching only PublicationInfoColumns for each row and
            // turning each row into an info object.
            foreach (IDataObject item in DataProvider.EnumerateAllObjects(false, NextDbPublication.PublicationInfoColumns))
            {
                yield return NextDbPublication.CreatePublicationInfo(item);
            }
        }

        IPublicationInfo IPublicationInfoManager.GetPublicationInfo(PublicationID id)
        {
            // Loads one object limited to the info column array. The PublicationID is cast to int
            // for the provider.
            return NextDbPublication.CreatePublicationInfo(DataProvider.GetObject((int)id, NextDbPublication.PublicationInfoColumnsArray));
        }

        #endregion
    }
}
