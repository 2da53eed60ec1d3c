/*
 * Wraps the tag table: typed get, insert, save and remove calls pass through to the base manager,
 * and TagSaved lets outside code hear about saves. Each tag is scoped to a table through its
 * TableID, so GetTag and GetAllTags filter on it and CreateTag writes it into the new row. GetTags
 * and GetTagsCount ask the category provider for the tags linked to one object. Both treat
 * DataIsNotAvailableException as meaning the object has no tags.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbTagManager : DbDataManager, IDbTagManager
    {
        ICategoryProvider _tagProvider;

        public DbTagManager(IVelbelioDatabaseNext nextDB, ICategoryProvider tagProvider) : base(nextDB)
        {
            _tagProvider = tagProvider;
        }

        protected override VELBELIO.Data.DF.DataObjectProvider.IDataObjectProvider DataProvider
        {
            get { return TagProvider; }
        }

        public VELBELIO.Data.DF.DataObjectProvider.ICategoryProvider TagProvider
        {
            get { return _tagProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Tag; }
        }

        public event EventHandler<DataEventArgs> TagSaved;
        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                // A subscriber to TagSaved is enough on its own to make the base call OnSaved,
                // even when the base has no other reason to.
                return base.HaveOnSavedToBeCalled || TagSaved != null;
            }
        }
        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The base handling runs first. The handler is copied to a local so that an
            // unsubscribe between the null check and the call cannot leave a null delegate.
            EventHandler<DataEventArgs> h = TagSaved;
            if (h != null)
                h(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        NextDbTag CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbTag(ido, this);
        }

        public IDbTag Get(int id)
        {
            return (IDbTag)GetDataObject(id);
        }

        public IDbTag InsertObject(object[] data)
        {
            return (IDbTag)InsertDataObject(data);
        }

        public bool SaveObject(IDbTag dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbTag dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public IList<IDbTag> GetTags(IDbDataObject dbObj)
        {
            List<IDbTag> retval = null;
            try
            {
                // Links are found by the object's ID paired with its table's LinkTableID.
                IList<IDataObject> objTags = TagProvider.GetTagsLinkedToObject(dbObj.ID, dbObj.Table.LinkTableID);
                if (objTags != null)
                    retval = objTags.Select(ido => (IDbTag)Get(ido)).ToList<IDbTag>();
            }
            catch (DataIsNotAvailableException)
            {
            }

            // An unavailable provider and a null result both give an empty list, so callers never
            // see null.
            if (retval == null)
                retval = new List<IDbTag>();
            return retval;
        }

        public int GetTagsCount(IDbDataObject dbObj)
        {
            int retval = 0;
            try
            {
                IList<IDataObject> objTags = TagProvider.GetTagsLinkedToObject(dbObj.ID, dbObj.Table.LinkTableID);
                if (objTags != null)
                    retval = objTags.Count;
            }
            catch (DataIsNotAvailableException)
            {
            }
            // Uses the same lookup as GetTags but only counts the rows. The result is 0 when the
            // data is unavailable or the list is null.
            return retval;
        }

        public IDbTag GetTag(string name, IDbDataObjectMetaData prototype)
        {
            int tableID = prototype.Table.LinkTableID;
            // Names are matched only within the prototype's table, so one name can belong to
            // separate tags in separate tables.
            return GetObjectByFilter<IDbTag>("Name = ? AND TableID = ?", new object[] { name, tableID });
        }

        public IDbTag CreateTag(int id, string name, bool isSystem, int? color, bool emphasize, int? tableId)
        {
            // The row order is id, name, isSystem, color, emphasize, tableId, two UTC timestamps
            // and an empty string. A null tableId gives a tag that AttachTag will never link.
            object[] data = new object[] {id, name, isSystem, color, emphasize, tableId, DateTimeProvider.Instance.CurrentUTC, DateTimeProvider.Instance.CurrentUTC, string.Empty };
            return CreateAndInsertDataObject<IDbTag>(data);
        }

        public IList<IDbTag> GetAllTags(int tableId)
        {
            KeyValuePair<string, object>[] query = 
            { 
                new KeyValuePair<string, object>("TableID", tableId),
            };
            // Only tags whose TableID equals tableId are returned.
            return GetAll<IDbTag>(query);
        }

        public new IList<IDbTag> GetAll()
        {
            return base.GetAll<IDbTag>();
        }

        public new IEnumerable<IDbTag> EnumerateAllObjects()
        {
            // Unlike the link manager, each row is resolved through Get<IDbTag> rather than built
            // fresh by CreateDbDataObjectImpl.
            return new DbObjectsEnumerable<IDbTag>(DataProvider.EnumerateAllObjects(), Get<IDbTag>);
        }
    }
}
