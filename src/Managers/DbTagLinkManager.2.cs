/*
 * Manages rows that link a tag to one object in some table. Each row is keyed by the tag's ID, the
 * object's ID and the object's link-table ID. AttachTag and DetachTag insert and remove such a
 * row. The lookup methods either scan the link rows directly or hand the work to the manager that
 * owns the tagged table. Reads and writes go through the category-link provider that the
 * constructor stores and DataProvider exposes to the base manager.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbTagLinkManager : DbDataManager, IDbTagLinkManager
    {
        ICategoryLinkProvider _tagLinkProvider;

        public DbTagLinkManager(IVelbelioDatabaseNext nextDB, ICategoryLinkProvider tagLinkProvider)
            : base(nextDB)
        {
            _tagLinkProvider = tagLinkProvider;
        }

        protected override VELBELIO.Data.DF.DataObjectProvider.IDataObjectProvider DataProvider
        {
            get { return TagLinkProvider; }
        }

        public ICategoryLinkProvider TagLinkProvider
        {
            get { return _tagLinkProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.TagLink; }
        }

        /// <summary>
        /// Returns the concrete NextDbTagLink from CreateDbDataObjectImpl, the same factory that
        /// EnumerateAllObjects uses.
        /// </summary>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        NextDbTagLink CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbTagLink(ido, this);
        }

        public void AttachTag(IDbDataObject dbObj, IDbTag tag)
        {
            // A tag can only be attached to objects of the table it was created for, and a
            // mismatch returns without inserting anything. GetValueOrDefault turns a null TableId
            // into 0, so the null check is what stops a tag with no table from matching an object
            // whose LinkTableID is 0.
            if (dbObj.Table.LinkTableID == tag.TableId.GetValueOrDefault() && (tag.TableId != null))
            {
                // The tag ID, object ID and link-table ID come in the same order that DetachTag
                // filters on. Both timestamps take the current UTC time.
                object[] data = new object[] { 0, tag.ID, dbObj.ID, dbObj.Table.LinkTableID, DateTimeProvider.Instance.CurrentUTC, DateTimeProvider.Instance.CurrentUTC, string.Empty };
                CreateAndInsertDataObject<IDbDataObject>(data);
            }
        }

        public void DetachTag(IDbDataObject dbObj, IDbTag tag)
        {
            // Only the single row returned for this exact tag, object and table triple is removed.
            // If no row matches, the call does nothing.
            IDbDataObject tagLink = GetObjectByFilter<IDbDataObject>("TagID = ? AND LinkID = ? AND LinkTableID = ?", new object[] { tag.ID, dbObj.ID, dbObj.Table.LinkTableID });
            if (tagLink != null)
                RemoveDataObject(tagLink);
        }

        public bool HasAssociatedObject(IDbTag tag)
        {
            // LIMIT 1 is added to the filter so that at most one ID is fetched. A null or empty
            // result counts as having no association.
            IList<int> idList = GetIdOfObjectsByFilter("TagID = ? LIMIT 1", new object[] { tag.ID });
            if ((idList != null) && (idList.Count > 0))
                return true;
            return false;
        }

        public IList<T> GetAssociatedObjects<T>(IDbTag tag, IDbDataObjectMetaData prototype)
        {
            // The link-table ID is cast to NextDbUtil.TableID to find the owning manager. That
            // manager must derive from DbDataManager, because otherwise the as-cast gives null.
            DbDataManager nextDBManager = NextDB.ManagerByID((NextDbUtil.TableID)prototype.Table.LinkTableID) as DbDataManager;
            IList<T> tagLinkObjects = nextDBManager.GetObjectsLinkedToTag<T>(tag.ID, prototype.Table.LinkTableID);

            // Callers always get a list, which is empty when the owning manager returns null.
            if (tagLinkObjects == null)
                tagLinkObjects = new List<T>();

            return tagLinkObjects;
        }

        public bool IsIdPresentAmongAssociatedObjects(IDbTag tag, IDbDataObjectMetaData prototype, int objectID)
        {
           return (NextDB.ManagerByID((NextDbUtil.TableID)prototype.Table.LinkTableID) as DbDataManager).IsIdPresentAmongLinkedToTag(tag.ID, prototype.Table.LinkTableID, objectID);
        }

        public new IEnumerator<IDbTagLink> EnumerateAllObjects()
        {
            // Wraps the provider's raw enumerator so that each IDataObject is turned into a
            // NextDbTagLink only when it is reached.
            return new DbObjectsEnumerator<IDbTagLink>(DataProvider.EnumerateAllObjects().GetEnumerator(), CreateDbDataObjectImpl);
        }
    }
}
