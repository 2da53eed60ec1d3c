/*
 * Manages tag records on top of a category provider. The base DbDataManager gets the provider
 * through DataProvider and the tag metadata through MetaData, and each raw IDataObject is wrapped
 * in a NextDbTag bound to this manager. Simple lookups go through base helpers such as
 * GetObjectByFilter and GetAll. Link queries call the provider directly and convert each result
 * with Get. The constructor calls OnProviderSetup last, after the provider field and history
 * builder are assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Events;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Utils;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbTagManager : DbDataManager, IDbTagManager
    {
        /// <summary>
        /// Assigned once in the constructor and exposed both as TagProvider and, to the base class,
        /// as DataProvider.
        /// </summary>
        private ICategoryProvider _tagProvider;
        /// <summary>
        /// Throws InvalidCastException unless nextDB also implements
        /// IVelbelioHistoryCommandDescBuilderFactory. The builder is a get-only property, so only the
        /// constructor can assign it.
        /// </summary>
        public DbTagManager(IVelbelioDatabaseNext nextDB, ICategoryProvider tagProvider) : base(nextDB)
        {
            _tagProvider = tagProvider;

            HistoryCommandDescriptionBuilder = ((IVelbelioHistoryCommandDescBuilderFactory)nextDB).CreateBuilderForManager<DbTagManager>();
            // Runs after _tagProvider and HistoryCommandDescriptionBuilder are set, so both are
            // already available if setup reads DataProvider or the builder.
            OnProviderSetup(_tagProvider);
        }

        public event EventHandler<DataEventArgs> TagSaved;

        #region Properties

        protected override IDataObjectProvider DataProvider => TagProvider;
        public ICategoryProvider TagProvider => _tagProvider;
        protected override IDbDataObjectMetaData MetaData => NextDbUtil.Tag;
        /// <summary>
        /// True if the base already requires it or TagSaved has at least one subscriber, so a
        /// TagSaved handler on its own is enough to make it true.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled => base.HaveOnSavedToBeCalled || TagSaved != null;
        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }
        #endregion

        protected override void OnSaved(DataEventArgs e)
        {
            // The base handling runs first, and TagSaved subscribers are notified afterwards.
            base.OnSaved(e);
            TagSaved?.Invoke(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido) => CreateDbDataObjectImpl(ido);

        /// <summary>
        /// Every manager-side tag object is a NextDbTag holding a reference back to this manager.
        /// </summary>
        private NextDbTag CreateDbDataObjectImpl(IDataObject ido) => new NextDbTag(ido, this);


        #region IDbTagManager
        public IDbTag Get(int id) => (IDbTag)GetDataObject(id);

        public IDbTag InsertObject(object[] data) => (IDbTag)InsertDataObject(data);

        public bool SaveObject(IDbTag dbDO) => SaveDataObject(dbDO);

        public bool RemoveObject(IDbTag dbDO) => RemoveDataObject(dbDO);

        /// <summary>
        /// Never returns null. A null provider result, or a DataIsNotAvailableException passed to
        /// HandleException, gives an empty list. Other exceptions propagate, and a null dbObj
        /// throws when its ID is read.
        /// </summary>
        public IList<IDbTag> GetTags(IDbDataObject dbObj)
        {
            List<IDbTag> resArray = null;

            try
            {
                // Links are keyed by the object's ID together with its table's LinkTableID, so
                // equal IDs in different tables are kept apart.
                IList<IDataObject> result = TagProvider.GetTagsLinkedToObject(dbObj.ID, dbObj.Table.LinkTableID);
                if (result != null)
                {
                    resArray = result.Select(ido => (IDbTag)Get(ido)).ToList();
                }
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            if (resArray == null)
            {
                resArray = new List<IDbTag>();
            }

            return resArray;
        }

        /// <summary>
        /// Uses the same provider query as GetTags but only counts the results without wrapping
        /// them. It returns 0 when the provider gives null or the data is unavailable.
        /// </summary>
        public int GetTagsCount(IDbDataObject dbObj)
        {
            var count = 0;
            try
            {
                var dataObjects = TagProvider.GetTagsLinkedToObject(dbObj.ID, dbObj.Table.LinkTableID);
                if (dataObjects != null)
                {
                    count = dataObjects.Count;
                }
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            
            return count;
        }

        /// <summary>
        /// The two placeholders are filled in order, first by name and then by the prototype's
        /// LinkTableID, so a name is only matched within one table.
        /// </summary>
        public IDbTag GetTag(string name, IDbDataObjectMetaData prototype)
        {
            int linkTableId = prototype.Table.LinkTableID;
            return GetObjectByFilter<IDbTag>("Name = ? AND TableID = ?", name, linkTableId);
        }

        /// <summary>
        /// The values are positional. The same UTC instant fills both timestamp slots, and the
        /// current sync version and an empty string end the row.
        /// </summary>
        public IDbTag CreateTag(int id, string name, bool isSystem, int? color, bool emphasize, int? tableId)
        {
            var now = DateTimeProvider.Instance.CurrentUTC;
            var data = new object[]
            {
                id, name, isSystem, color, emphasize, tableId, now, now, NextDB.SyncVersionManager.Version, string.Empty
            };
           
            return CreateAndInsertDataObject<IDbTag>(data);
        }

        public IList<IDbTag> GetAllTags(int tableId)
        {
            // Filters on the TableID column, which is the same column GetTag matches against a
            // LinkTableID.
            return GetAll<IDbTag>(new KeyValuePair<string, object>("TableID", tableId));
        }

        public IList<IDbTag> GetAll()
        {
            return GetAll<IDbTag>();
        }
        /// <summary>
        /// The provider's sequence is wrapped and converted through Get&lt;IDbTag&gt; as it is
        /// enumerated.
        /// </summary>
        public IEnumerable<IDbTag> EnumerateAllObjects() => new DbObjectsEnumerable<IDbTag>(DataProvider.EnumerateAllObjects(), Get<IDbTag>);

        /// <summary>
        /// Has the same null and unavailable handling as GetTags. Uniqueness and name ordering come
        /// entirely from the provider query.
        /// </summary>
        public IList<IDbTag> GetUniqueNameSortedTagsForTable(int tableId)
        {
            List<IDbTag> resArray = null;

            try
            {
                IList<IDataObject> result = TagProvider.GetUniqueNameSortedTagsLinkedToTable(tableId);
                if (result != null)
                {
                    resArray = result.Select(ido => (IDbTag)Get(ido)).ToList();
                }
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            if (resArray == null)
            {
                resArray = new List<IDbTag>();
            }

            return resArray;
        }
        #endregion
    }
}
