/*
 * Manages child-relationship records that link a person to a relationship, built on the
 * DbDataManager base. The constructor attaches an IChildProvider, and that provider then serves as
 * DataProvider for the base class's get, insert, save and remove helpers. CreateDbDataObject wraps
 * each raw row in a NextDbChildRelationship bound to this manager. The create methods build a
 * column dictionary with timestamps and the current sync version before inserting.
 * SetPreferredChildRelationship saves each row of a person whose preferred flag changes.
 * SetPreferredChildRelationshipIfAbsent hands the work to the provider and then updates any cached
 * copies of the rows it reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using System.Diagnostics.Contracts;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Managers.Extended.Data;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
  public class DbChildRelationshipManager : DbDataManager, IDbChildRelationshipManager, IExtendedDbChildRelationshipManager
  {
    /// <summary>
    /// Serves the base class's generic row access and also the child-specific queries such as sort
    /// clearing, iteration and nature lookups.
    /// </summary>
    private IChildProvider _childRelationshipProvider;

    /// <summary>
    /// Raised after the base OnSaved notification, with the same event arguments.
    /// </summary>
    public event EventHandler<DataEventArgs> ChildRelationshipSaved;

    /// <summary>
    /// Builder that is used to convert VelbelioHistoryCommandInfo (info about user change) to string.
    /// </summary>
    protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

    public DbChildRelationshipManager(IVelbelioDatabaseNext nextDB, IChildProvider childRelationshipProvider)
      : base(nextDB)
    {
      _childRelationshipProvider = childRelationshipProvider;
      HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbChildRelationshipManager>();
      // The field is assigned first, so DataProvider already returns this provider by the time
      // OnProviderSetup runs.
      OnProviderSetup(_childRelationshipProvider);
    }

    protected override IDataObjectProvider DataProvider
    {
      get { return ChildRelationshipProvider; }
    }

    public IChildProvider ChildRelationshipProvider
    {
      get { return _childRelationshipProvider; }
    }

    /// <summary>
    /// True when the base class needs OnSaved or when anyone has subscribed to
    /// ChildRelationshipSaved, so a subscriber alone is enough to request OnSaved calls.
    /// </summary>
    protected override bool HaveOnSavedToBeCalled
    {
      get { return base.HaveOnSavedToBeCalled || ChildRelationshipSaved != null; }
    }

    protected override void OnSaved(DataEventArgs e)
    {
      base.OnSaved(e);
      if (ChildRelationshipSaved != null)
        ChildRelationshipSaved(this, e);
    }

    protected override IDbDataObject CreateDbDataObject(IDataObject ido)
    {
      return CreateDbDataObjectImpl(ido);
    }

    private NextDbChildRelationship CreateDbDataObjectImpl(IDataObject ido)
    {
      return new NextDbChildRelationship(ido, this);
    }

    protected override IDbDataObjectMetaData MetaData
    {
      get { return NextDbUtil.ChildRelationship; }
    }

    /// <summary>
    /// Person and relationship must be non-null because their IDs are read directly. A null nature
    /// is stored as 0, Preferred starts false, and SyncVersion comes from the sync version manager
    /// at insert time.
    /// </summary>
    public IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship,
      bool isPrivate, int order, int? nature1, int? nature2)
    {
      IDictionary<string, object> data = new Dictionary<string, object>();
      // Read once so that CreateDate and UpdateDate hold the same instant.
      var createDate = DateTimeProvider.Instance.CurrentUTC;
      data["PersonID"] = person.ID;
      data["RelationshipID"] = relationship.ID;
      data["Nature1"] = nature1.GetValueOrDefault(0);
      data["Nature2"] = nature2.GetValueOrDefault(0);
      data["ChildOrder"] = order;
      data["Private"] = isPrivate;
      data["Preferred"] = false;
      data["CreateDate"] = createDate;
      data["UpdateDate"] = createDate;
      data["SyncVersion"] = NextDB.SyncVersionManager.Version;
      data["UID"] = "";
      return InsertNewDataObject<IDbChildRelationship>(data);
    }

    public IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship)
    {
      // Defaults: not private, order 0 and both natures 0.
      return CreateChildRelationship(person, relationship, false, 0, 0, 0);
    }

    #region IDbChildRelationshipManager Members

    public IDbChildRelationship Get(int id)
    {
      return (IDbChildRelationship) GetDataObject(id);
    }

    public IDbChildRelationship InsertObject(object[] data)
    {
      return (IDbChildRelationship) InsertDataObject(data);
    }

    public bool SaveObject(IDbChildRelationship dbDO)
    {
      return SaveDataObject(dbDO);
    }

    public bool RemoveObject(IDbChildRelationship dbDO)
    {
      return RemoveDataObject(dbDO);
    }

    /// <summary>
    /// The cache is cleared after success and also after a DataIsNotAvailableException, so cached
    /// objects do not keep old ChildOrder values. Any other exception propagates before the clear.
    /// </summary>
    public void ClearChildSortOrder()
    {
      try
      {
        _childRelationshipProvider.ClearChildSortOrder();
      }
      catch (DataIsNotAvailableException ex)
      {
        HandleException(ex);
      }
      ClearCache();
    }

    public IList<IDbChildRelationship> GetChildRelationships(IDbPerson person)
    {
      // Filters on PersonID only, so the order comes from GetAll, unlike the relationship
      // overload, which sorts explicitly.
      var filter = new[] {new KeyValuePair<string, object>("PersonID", person.ID)};
      return GetAll<IDbChildRelationship>(filter);
    }

    public IList<IDbChildRelationship> GetChildRelationships(IDbRelationship relationship)
    {
      // Sorts by ChildOrder with ID as the tiebreaker, so children with equal order, such as the
      // default 0, still come back in a fixed sequence.
      return GetObjectsByFilter<IDbChildRelationship>("RelationshipID = ? ORDER BY ChildOrder, ID", relationship.ID);
    }


    public IDbChildRelationship GetPreferredChildRelationship(IDbPerson person)
    {
      // Preferred is matched against the integer 1. If several rows match, the first one returned
      // is used, and null comes back when none matches.
      KeyValuePair<string, object>[] filter =
      {
        new KeyValuePair<string, object>("PersonID", person.ID),
        new KeyValuePair<string, object>("Preferred", (int) 1)
      };
      return GetAll<IDbChildRelationship>(filter).FirstOrDefault();
    }

    public void SetPreferredChildRelationship(IDbPerson person, IDbChildRelationship childRelationship)
    {
      // A null choice maps to ID 0. Every row whose ID differs from the chosen one ends with
      // Preferred false.
      int childRelationshipId = childRelationship == null ? 0 : childRelationship.ID;

      KeyValuePair<string, object>[] filter =
      {
        new KeyValuePair<string, object>("PersonID", person.ID)
      };
      var allRelationships = GetAll<IDbChildRelationship>(filter);
      // Only rows whose flag differs from the target are changed and saved. For example, moving
      // the preference from row 5 to row 7 saves exactly those two rows.
      foreach (var childRel in allRelationships)
        if (childRel.Preferred != (childRel.ID == childRelationshipId))
        {
          childRel.Preferred = (childRel.ID == childRelationshipId);
          childRel.Save();
        }
    }

    #endregion

    public IEnumerable<IDbChildRelationship> EnumerateAllObjects()
    {
      // Wraps the provider's full enumeration and maps each raw item through
      // Get<IDbChildRelationship>.
      return new DbObjectsEnumerable<IDbChildRelationship>(DataProvider.EnumerateAllObjects(false), Get<IDbChildRelationship>);
    }

    public void FilterAndProcess(Action<IDbChildRelationship> action, string sqlFilter, params object[] parameters)
    {
      FilterAndProcess<IDbChildRelationship>(action, sqlFilter, parameters);
    }

    public void IterateChildRelationship(Action<long, long> callback)
    {
      // The provider receives true while the database is syncing or importing. The callback gets
      // two long values per row, as the provider defines them.
      bool syncInProcess = NextDB.Syncing || NextDB.Importing;
      try
      {
        ChildRelationshipProvider.IterateChildRelationship(callback, syncInProcess);
      }
      catch (DataIsNotAvailableException ex)
      {
        HandleException(ex);
      }
    }
    public void SetPreferredChildRelationshipIfAbsent(IDbPerson person, IDbChildRelationship childRelationship)
    {
      // A null choice maps to ID 0, just as in SetPreferredChildRelationship.
      int childRelationshipId = childRelationship == null ? 0 : childRelationship.ID;

      var utcNow = DateTimeProvider.Instance.CurrentUTC;
      try
      {
        // The provider receives the person ID, the chosen ID and a single UTC timestamp, and
        // returns a list of row IDs. Each of those rows that is cached gets its Preferred flag set
        // by the same rule, and its UpdateDate set to that same timestamp. The cached objects are
        // not saved here.
        var updatedCr = ChildRelationshipProvider.SetPreferredChildRelationshipIfAbsent(person.ID, childRelationshipId, utcNow);
        foreach (var relatationshipId in updatedCr)
        {
          // GetCached yields null for rows that are not held in memory, and those rows are
          // skipped. The long ID is narrowed to int for the lookup.
          var relationship = (IDbChildRelationship)GetCached((int)relatationshipId);
          if (relationship != null)
          {
            if (relationship.Preferred != (relationship.ID == childRelationshipId))
            {
              relationship.Preferred = relationship.ID == childRelationshipId;
              relationship.UpdateDate = utcNow;
            }
          }

        }
      }
      catch (DataIsNotAvailableException ex)
      {
        HandleException(ex);
      }
    }

    /// <summary>
    /// The continuation rethrows the inner exception of a faulted task, so callers see the
    /// provider's own error rather than an AggregateException wrapper. On success, the rows are
    /// wrapped in a sorted list whose accessor turns each row into a ChildParentRelationshipInfo.
    /// </summary>
    public System.Threading.Tasks.Task<ICustomChildRelationshipSortedList> GetRelationshipsByNature(int nature, bool sortByChildName, bool isAscending = true)
    {
      return _childRelationshipProvider.GetRelationshipsWithParentByNature(nature, sortByChildName, isAscending)
        .ContinueWith<ICustomChildRelationshipSortedList>((t) =>
          {
            if (t.Status == System.Threading.Tasks.TaskStatus.Faulted)
              throw t.Exception.InnerException;
            return new DbCustomChildRelationshipSortedList(t.Result, new AccessorsDbObjectProvider<ChildParentRelationshipInfo>((ido) =>
            {
              Contract.Assert(ido != null);
              // Columns are read by position from ParentChildNameQueryColumn. Numeric columns go
              // through IntegralUnboxing, while names use "as string" and become null when the
              // value is not a string.
              long id = IntegralUnboxing.ToInt64(ido[(int)ParentChildNameQueryColumn.RelationID]);
              long parentId = IntegralUnboxing.ToInt64(ido[(int)ParentChildNameQueryColumn.ParentID]);
              var childName = ido[(int)ParentChildNameQueryColumn.ChildName] as string;
              var parentName = ido[(int)ParentChildNameQueryColumn.ParentName] as string;
              var natureId = IntegralUnboxing.ToInt32(ido[(int)ParentChildNameQueryColumn.NatureId]);
              // Relation and parent IDs are expected to be nonzero for every row.
              Contract.Assert(id != default(long) && parentId != default(long));
              return new ChildParentRelationshipInfo(id, parentId, childName, parentName, natureId);
            }), GetExceptionNotifyee());
          });
    }
  }
}
