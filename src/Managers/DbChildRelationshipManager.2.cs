/*
 * Manages the records that link a person to a relationship as a child. Generic insert, lookup,
 * caching and save work comes from the DbDataManager base. Bulk and specialised storage calls go
 * to an IChildProvider. The base reaches storage through DataProvider and MetaData, and each raw
 * provider object is wrapped by CreateDbDataObject into a NextDbChildRelationship bound to this
 * manager. Saves are reported through OnSaved, which also raises ChildRelationshipSaved. The
 * preferred flag can be kept up in two ways: SetPreferredChildRelationship loads and saves each
 * record itself, while SetPreferredChildRelationshipIfAbsent lets the provider change storage and
 * then brings any cached copies into line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbChildRelationshipManager : DbDataManager, IDbChildRelationshipManager, IExtendedDbChildRelationshipManager
    {
        public event EventHandler<DataEventArgs> ChildRelationshipSaved;

        private IChildProvider _childRelationshipProvider;
        #region DbDataManager Members

        public DbChildRelationshipManager(IVelbelioDatabaseNext nextDB, IChildProvider childRelationshipProvider) : base(nextDB)
        {
            _childRelationshipProvider = childRelationshipProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return ChildRelationshipProvider; }
        }

        public IChildProvider ChildRelationshipProvider
        {
            get { return _childRelationshipProvider; }
        }

        protected override bool HaveOnSavedToBeCalled
        {
            // Adds a subscriber check on top of the base condition, so attaching any handler to
            // ChildRelationshipSaved is enough to make this true.
            get { return base.HaveOnSavedToBeCalled || ChildRelationshipSaved != null; }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // The delegate is copied to a local before the null check and call. A handler detached
            // from another thread in between therefore cannot cause a NullReferenceException.
            var saved = ChildRelationshipSaved;
            saved?.Invoke(this, e);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbChildRelationship CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbChildRelationship(ido, this);
        }

        #endregion

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.ChildRelationship; }
        }

        #region IDbChildRelationshipManager Members        

        public IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship, bool isPrivate, int order, int? nature1, int? nature2)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["PersonID"] = person.ID;
            parameters["RelationshipID"] = relationship.ID;

            // A null nature is stored as 0, so null and an explicit 0 give identical records; the
            // same applies to nature2 below.
            parameters["Nature1"] = nature1 == null ? 0 : (int)nature1;
            parameters["Nature2"] = nature2 == null ? 0 : (int)nature2;
            parameters["ChildOrder"] = order;
            parameters["Private"] = isPrivate;
            // New records always start unpreferred; the preferred flag is changed only afterwards
            // through the SetPreferred methods.
            parameters["Preferred"] = false;
            parameters["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
            // The current time is read twice, so CreateDate and UpdateDate may differ slightly if
            // the clock moves between the two reads.
            parameters["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
            parameters["UID"] = string.Empty;

            return InsertNewDataObject<IDbChildRelationship>(parameters);
        }

        public IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship)
        {
            // Uses a non-private record with order 0 and both natures 0, which the full overload
            // stores the same way as null natures.
            return CreateChildRelationship(person, relationship, false, 0, 0, 0);
        }

        public IDbChildRelationship Get(int id)
        {
            return (IDbChildRelationship)GetDataObject(id);
        }

        public IDbChildRelationship InsertObject(object[] data)
        {
            return (IDbChildRelationship)InsertDataObject(data);
        }

        public bool SaveObject(IDbChildRelationship dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbChildRelationship dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public void ClearChildSortOrder()
        {
            // Storage is cleared first and the cache afterwards, so later lookups reload records
            // instead of returning cached objects with the old sort order.
            _childRelationshipProvider.ClearChildSortOrder();
            ClearCache();
        }

        public IList<IDbChildRelationship> GetChildRelationships(IDbPerson person)
        {
            KeyValuePair<string, object>[] filters = new KeyValuePair<string, object>[1];
            filters[0] = new KeyValuePair<string, object>("PersonID", person.ID);
            return GetAll<IDbChildRelationship>(filters);
        }

        public IList<IDbChildRelationship> GetChildRelationships(IDbRelationship relationship)
        {
            // Unlike the person overload, this uses a raw SQL filter so results come back sorted
            // by ChildOrder; records with equal ChildOrder are ordered by ID.
            return GetObjectsByFilter<IDbChildRelationship>("RelationshipID = ? ORDER BY ChildOrder, ID", relationship.ID);
        }

        public IDbChildRelationship GetPreferredChildRelationship(IDbPerson person)
        {
            KeyValuePair<string, object>[] filters = new KeyValuePair<string, object>[2];
            filters[0] = new KeyValuePair<string, object>("PersonID", person.ID);
            filters[1] = new KeyValuePair<string, object>("Preferred", 1);
            // Returns null when no record is marked preferred; if several are marked, only the
            // first one returned is used.
            return GetAll<IDbChildRelationship>(filters).FirstOrDefault();
        }

        public void SetPreferredChildRelationship(IDbPerson person, IDbChildRelationship childRelationship)
        {
            // A null argument becomes ID 0, so every record whose ID is not 0 ends up unpreferred.
            int childRelationshipID = childRelationship == null ? 0 : childRelationship.ID;

            KeyValuePair<string, object>[] filters = new KeyValuePair<string, object>[1];
            filters[0] = new KeyValuePair<string, object>("PersonID", person.ID);

            foreach (var record in GetAll<IDbChildRelationship>(filters))
            {
                // Only records whose flag differs from the target are changed and saved. Example:
                // records 5, 7 and 9 with 7 preferred and target 9. Record 7 is set false and
                // saved, record 9 is set true and saved, and record 5 is not touched.
                if (record.Preferred != (record.ID == childRelationshipID))
                {
                    record.Preferred = (record.ID == childRelationshipID);
                    record.Save();
                }
            }
        }

        public IEnumerable<IDbChildRelationship> EnumerateAllObjects()
        {
            // Wraps the provider's enumeration and turns each item into a manager object through
            // Get<IDbChildRelationship>.
            return new DbObjectsEnumerable<IDbChildRelationship>(DataProvider.EnumerateAllObjects(), Get<IDbChildRelationship>);
        }

        public void FilterAndProcess(Action<IDbChildRelationship> action, string sqlFilter, params object[] parameters)
        {
            FilterAndProcess<IDbChildRelationship>(action, sqlFilter, parameters);
        }

        public void IterateChildRelationship(Action<long, long> callback)
        {
            // The master connection is requested while the database is syncing or importing.
            bool useMasterConnection = NextDB.Syncing || NextDB.Importing;
            ChildRelationshipProvider.IterateChildRelationship(callback, useMasterConnection);
        }

        public void SetPreferredChildRelationshipIfAbsent(IDbPerson person, IDbChildRelationship childRelationship)
        {
            int childRelationshipID = childRelationship == null ? 0 : childRelationship.ID;
            DateTime timeOfChange = DateTimeProvider.Instance.CurrentUTC;
            // The provider makes the change in storage with the given timestamp and returns the
            // IDs it changed; this loop only updates in-memory copies and saves nothing.
            foreach (long childRelationshipIDToChange in ChildRelationshipProvider.SetPreferredChildRelationshipIfAbsent(person.ID, childRelationshipID, timeOfChange))
            {
                // Records that are not in the cache are skipped.
                var recordToChange = (IDbChildRelationship)GetCached((int)childRelationshipIDToChange);
                if (recordToChange != null)
                {
                    if (recordToChange.Preferred != (recordToChange.ID == childRelationshipID))
                    {
                        recordToChange.Preferred = (recordToChange.ID == childRelationshipID);
                        // Uses the same timestamp that was passed to the provider, so the cached
                        // copy matches what storage received.
                        recordToChange.UpdateDate = timeOfChange;
                    }
                }
            }
        }

        #endregion
    }
}
