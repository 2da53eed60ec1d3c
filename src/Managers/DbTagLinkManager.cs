/*
 * Manages rows that link tags to other records, each row holding a tag ID, a linked object ID and
 * the link table ID. AttachTag inserts a row only when the object's table matches the tag's table,
 * and DetachTag removes the matching row. Queries for tagged objects are forwarded to the manager
 * registered for the prototype's link table.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbTagLinkManager : DbDataManager, IDbTagLinkManager, IDbDataManager
    {
        private ICategoryLinkProvider _tagLinkProvider;

        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        public DbTagLinkManager(IVelbelioDatabaseNext nextDB, ICategoryLinkProvider tagLinkProvider) : base(nextDB)
        {
            _tagLinkProvider = tagLinkProvider;
            this.HistoryCommandDescriptionBuilder =
                nextDB.CreateBuilderForManager<DbTagLinkManager>();
            OnProviderSetup(_tagLinkProvider);
        }

        protected override IDataObjectProvider DataProvider => TagLinkProvider;

        public ICategoryLinkProvider TagLinkProvider => _tagLinkProvider;


        protected override IDbDataObjectMetaData MetaData => NextDbUtil.TagLink;
        
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }
        private NextDbTagLink CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbTagLink(ido, this);
        }

        public void AttachTag(IDbDataObject dbObj, IDbTag tag)
        {
            // A tag belongs to one table: when the object's table link ID differs from the tag's
            // table ID, nothing is inserted and no error is raised.
            if (dbObj.Table.LinkTableID == tag.TableId)
            {
                var now = DateTimeProvider.Instance.CurrentUTC;
                // The array is positional, so its order must match the columns the provider
                // expects; it is stamped with the current sync version from NextDB.
                var values = new object[]
                {
                    0,
                    tag.ID,
                    dbObj.ID,
                    dbObj.Table.LinkTableID,
                    now,
                    now,
                    this.NextDB.SyncVersionManager.Version,
                    string.Empty
                };
                
                CreateAndInsertDataObject<IDbDataObject>(values);
            }
        }

        public void DetachTag(IDbDataObject dbObj, IDbTag tag)
        {
            // Matches on tag, object and table together, so the same object ID in another table is
            // not touched; no match means nothing is removed.
            var obj = GetObjectByFilter<IDbDataObject>("TagID = ? AND LinkID = ? AND LinkTableID = ?", tag.ID, dbObj.ID, dbObj.Table.LinkTableID);
            if (obj != null)
            {
                RemoveDataObject(obj);
            }
        }

        public bool HasAssociatedObject(IDbTag tag)
        {
            // LIMIT 1 is appended to the filter so at most one ID is fetched just to test
            // existence.
            var existInList = GetIdOfObjectsByFilter("TagID = ? LIMIT 1", tag.ID);
            if(existInList != null && existInList.Count>0)
            {
                return true;
            }
            return false;
        }

        public IList<T> GetAssociatedObjects<T>(IDbTag tag, IDbDataObjectMetaData prototype)
        {
            // The row work is done by the manager for the prototype's link table, found through
            // NextDB by that table ID.
            var managerToRenderObjects = (this.NextDB.ManagerByID((NextDbUtil.TableID)prototype.Table.LinkTableID) as DbDataManager);
            var objects = managerToRenderObjects.GetObjectsLinkedToTag<T>(tag.ID, prototype.Table.LinkTableID);
            // Callers always get a list: a null result becomes an empty one.
            if (objects == null)
            {
                objects = new List<T>();
            }
            return objects;
        }
        public bool IsIdPresentAmongAssociatedObjects(IDbTag tag, IDbDataObjectMetaData prototype, int objectID)
        {
            var managerToRenderObjects = this.NextDB.ManagerByID((NextDbUtil.TableID)prototype.Table.LinkTableID) as DbDataManager;
            return managerToRenderObjects.IsIdPresentAmongLinkedToTag(tag.ID, prototype.Table.LinkTableID, objectID);
        }

        public IEnumerator<IDbTagLink> EnumerateAllObjects()
        {
            // Tag-link objects are built lazily as the provider's rows are enumerated.
            return new DbObjectsEnumerator<IDbTagLink>(this.DataProvider.EnumerateAllObjects().GetEnumerator(), CreateDbDataObjectImpl);
        }
    }
}
