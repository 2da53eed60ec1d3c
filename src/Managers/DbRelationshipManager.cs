/*
 * Exposes relationship rows, each linking two person IDs, through the generic data-manager base
 * class: creation with default column values, single-object get/save/remove, filtered queries,
 * bulk lookups by lists of person IDs, and sorted live lists built from joined tables. Most
 * queries build a filter string with "?" placeholders from the relationship metadata column names
 * and pass it with parameters to base-class helpers. Every data object the base class materialises
 * is wrapped by CreateDbDataObject into a NextDbRelationship bound to this manager. The
 * relationship provider given to the constructor backs both the base class (through DataProvider)
 * and the provider-specific calls here. Some lookups catch DataIsNotAvailableException, pass it to
 * HandleException and return null or an empty collection instead of throwing.
 */
namespace VELBELIO.Data.NextDB.Managers
{
  using VELBELIO.Data.DB;
  using VELBELIO.Data.DF.DataObjectProvider;
  using VELBELIO.Data.DF.DataObjects;
  using VELBELIO.Data.NextDB.Commands;
  using VELBELIO.Data.NextDB.Managers.Extended;
  using VELBELIO.Data.NextDB.Objects;
  using VELBELIO.Data.NextDB.Sort;
  using VELBELIO.Data.NextDB.Utils;
  using VELBELIO.Shared;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  public class DbRelationshipManager : DbDataManager, IDbRelationshipManager, IDbRelationshipManagerForReports, IExtendedDbRelationshipManager
  {
    #region private fields

    /// <summary>
    /// Set once in the constructor; DataProvider and RelationshipProvider both return this same
    /// instance.
    /// </summary>
    private IRelationshipProvider _relationshipProvider = null;

    #endregion

    #region public events

    /// <summary>
    /// Raised from OnSaved after the base class has handled the save.
    /// </summary>
    public event EventHandler<DataEventArgs> RelationshipSaved = null;

    #endregion

    #region properties

    /// <summary>
    /// Built in the constructor from the database for this manager type.
    /// </summary>
    protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

    #endregion

    #region constructor

    public DbRelationshipManager(IVelbelioDatabaseNext nextDB, IRelationshipProvider relationshipProvider)
      : base(nextDB)
    {
      // Assigned before OnProviderSetup is called, so DataProvider, which reads this field through
      // RelationshipProvider, already returns the provider at that point.
      _relationshipProvider = relationshipProvider;
      HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbRelationshipManager>();
      OnProviderSetup(_relationshipProvider);
    }

    #endregion

    #region DbDataMgr Overrides

    /// <summary>
    /// The base class reaches the backing store only through this override.
    /// </summary>
    protected override IDataObjectProvider DataProvider => RelationshipProvider;

    public IRelationshipProvider RelationshipProvider => _relationshipProvider;

    public void FixRelationShips()
    {
        // Delegates the whole repair to the provider; nothing here touches cached objects.
        this.RelationshipProvider.FixRelationShips();
    }

    protected override IDbDataObjectMetaData MetaData => NextDbUtil.Relationship;

    /// <summary>
    /// Also true when only RelationshipSaved has subscribers, so those subscribers are notified
    /// even if the base class needs no OnSaved call of its own.
    /// </summary>
    protected override bool HaveOnSavedToBeCalled =>
      base.HaveOnSavedToBeCalled || RelationshipSaved != null;

    #endregion

    protected override void OnSaved(DataEventArgs e)
    {
      // Base handling runs first, so RelationshipSaved subscribers see a save the base class has
      // already processed.
      base.OnSaved(e);

      // An event field with no subscribers is null; invoking it would throw
      // NullReferenceException.
      if (RelationshipSaved != null)
        RelationshipSaved(this, e);
    }

    protected override IDbDataObject CreateDbDataObject(IDataObject ido)
    {
      // Every relationship the base class creates from a data object goes through this path.
      return CreateDbDataObjectImpl(ido);
    }

    private NextDbRelationship CreateDbDataObjectImpl(IDataObject ido)
    {
      return new NextDbRelationship(ido, this);
    }

    //////////////////////////////////////////////////////////////////////////
    // Relationship specific

    #region create relationship

    public IDbRelationship CreateRelationship(IDbPerson person1, IDbPerson person2)
    {
      // Passing 0 means no explicit ID is written; see CreateRelationshipWithID.
      return CreateRelationshipWithID(0, person1, person2);
    }


    public IDbRelationship CreateRelationshipWithID(int relationshipID, IDbPerson person1, IDbPerson person2)
    {
      // Column name to value map handed to InsertNewDataObject; only the columns set below are
      // supplied.
      IDictionary<string, object> columnsValuesPairs = new Dictionary<string, object>();
      // Read once so CreateDate and UpdateDate get the identical timestamp.
      DateTime utcCurrentTime = DateTimeProvider.Instance.CurrentUTC;

      // With ID 0 the ID column is left out of the map, so the insert supplies no value for it;
      // any non-zero value is written as the row's ID.
      if (relationshipID != 0)
      {
        columnsValuesPairs[NextDbRelationship.MetaData.ID.Name] = relationshipID;
      }

      // A null person stores a null ID on that side. For example, CreateRelationship(p, null)
      // gives Person2ID null, so such a row is skipped by MarriageCount and by the NOT ... IS NULL
      // filters of the sorted queries.
      columnsValuesPairs[NextDbRelationship.MetaData.Person1ID.Name] = person1?.ID;
      columnsValuesPairs[NextDbRelationship.MetaData.Person2ID.Name] = person2?.ID;
      // New rows start with type, status, nature and both orders at 0, and as not private.
      columnsValuesPairs[NextDbRelationship.MetaData.RelationType.Name] = 0;
      columnsValuesPairs[NextDbRelationship.MetaData.Status.Name] = 0;
      columnsValuesPairs[NextDbRelationship.MetaData.Nature.Name] = 0;
      columnsValuesPairs[NextDbRelationship.MetaData.Order1.Name] = 0;
      columnsValuesPairs[NextDbRelationship.MetaData.Order2.Name] = 0;
      columnsValuesPairs[NextDbRelationship.MetaData.IsPrivate.Name] = false;
      columnsValuesPairs[NextDbRelationship.MetaData.CreateDate.Name] = utcCurrentTime;
      columnsValuesPairs[NextDbRelationship.MetaData.UpdateDate.Name] = utcCurrentTime;
      // Stamps the row with the database's current sync version.
      columnsValuesPairs[NextDbRelationship.MetaData.SyncVersion.Name] = NextDB.SyncVersionManager.Version;
      columnsValuesPairs[NextDbRelationship.MetaData.UID.Name] = string.Empty;

      // Inserts the row and returns it typed as IDbRelationship.
      return InsertNewDataObject<IDbRelationship>(columnsValuesPairs);
    }

    #endregion

    public IDbRelationship Get(int id)
    {
      return (IDbRelationship)GetDataObject(id);
    }

    public IDbRelationship InsertObject(object[] data)
    {
      return (IDbRelationship)InsertDataObject(data);
    }

    public bool SaveObject(IDbRelationship dbDO)
    {
      return SaveDataObject(dbDO);
    }

    public bool RemoveObject(IDbRelationship dbDO)
    {
      return RemoveDataObject(dbDO);
    }

    public int MarriageCount
    {
      get
      {
        // Counts only rows whose two person ID columns are both greater than zero; rows with a
        // zero or null side are not counted. The filter uses no placeholders, so no parameters are
        // passed.
        return (int)GetNumberOfObjectsByFilter(
          NextDbRelationship.MetaData.Person1ID.Name + " > 0 AND " +
          NextDbRelationship.MetaData.Person2ID.Name + " > 0");
      }
    }

    /// <summary>
    /// Returns person IDs narrowed from long to int, or null when the provider returns null or the
    /// data is not available.
    /// </summary>
    public IList<int> GetPersonForRelationship(int relationshipId)
    {
      IList<int> personIdList = null;

      try
      {
        IList<long> personIdLongList =
        RelationshipProvider.GetPersonForRelationship(relationshipId);
        if (personIdLongList != null)
        {
          personIdList = personIdLongList.Select(personId => (int)personId).ToList();
        }
      }
      catch (DataIsNotAvailableException e)
      {
        HandleException(e);
      }
      return personIdList;
    }

    public IList<IDbRelationship> GetRelationships(IDbPerson person)
    {
      IList<IDbRelationship> relationships = null;
      // A null person yields an empty list rather than null.
      if (person != null)
      {
        // The same person ID is bound to both placeholders, so matches on either side are
        // returned.
        string filter = string.Format("{0} = ? OR {1} = ?",
          NextDbRelationship.MetaData.Person1ID.Name,
          NextDbRelationship.MetaData.Person2ID.Name);

        relationships = GetObjectsByFilter<IDbRelationship>(filter,
          person.ID, person.ID);
      }
      else
      {
        relationships = new List<IDbRelationship>();
      }
      return relationships;
    }

    public IDbRelationship GetPeopleRelationship(int Person1ID, int Person2ID)
    {
      // Order matters: (5, 9) finds a row with Person1ID 5 and Person2ID 9 but not one stored as
      // (9, 5).
      string filter = string.Format("{0} = ? AND {1} = ?",
        NextDbRelationship.MetaData.Person1ID.Name,
        NextDbRelationship.MetaData.Person2ID.Name);

      return GetObjectByFilter<IDbRelationship>(filter, Person1ID, Person2ID);
    }

    public System.Collections.Generic.IEnumerable<IDbRelationship> EnumerateAllObjects()
    {
      // Each provider data object is turned into an IDbRelationship through the base class's Get.
      return new DbObjectsEnumerable<IDbRelationship>(DataProvider.EnumerateAllObjects(false, null), this.Get<IDbRelationship>);
    }

    public void FilterAndProcess(Action<IDbRelationship> action, string sqlFilter, params object[] parameters)
    {
      FilterAndProcess<IDbRelationship>(action, sqlFilter, parameters);
    }

    public void IterateRelationship(Action<long, long, long> callback)
    {
      // The cache override is requested while the database is importing or syncing.
      bool overrideCache = NextDB.Importing || NextDB.Syncing;
      RelationshipProvider.IterateRelationship(callback, overrideCache);
    }

    public IList<IDbRelationship> GetAll() => GetAll<IDbRelationship>();

    #region New generation of provider

    /// <summary>
    /// Hides the base Get with a typed result so it can be used as a method group by ConvertAll and
    /// the accessor provider below.
    /// </summary>
    protected new IDbRelationship Get(IDataObject ido)
    {
      return (IDbRelationship)base.Get(ido);
    }

    /// <summary>
    /// Typed counterpart of the base GetCached, paired with Get in the sorted lists' accessor
    /// provider.
    /// </summary>
    protected new IDbRelationship GetCached(int objID)
    {
      return (IDbRelationship)base.GetCached(objID);
    }

    public IEnumerable<IDbRelationship> GetReleatedRelationshipsSync(IList<int> lookupPersonsIDs,
      bool isSortedByWife = false)
    {
      // The provider result is copied into a list first so ConvertAll can map each data object
      // through Get; isSortedByWife is passed through unchanged.
      return RelationshipProvider.GetReleatedRelationships(lookupPersonsIDs,
        isSortedByWife).ToList().ConvertAll(Get);
    }

    public IDictionary<int, IDbRelationship> GetPreferredRelationships(IList<int> lookupPersonsIDs)
    {
      // Keeps the provider's person-ID keys and maps each value through Get.
      return RelationshipProvider.GetPreferredRelationships(lookupPersonsIDs).
        ToDictionary(c => c.Key, c => Get(c.Value));
    }

    public IDictionary<int, IEnumerable<IDbRelationship>> GetPeopleRelationships(IList<int> lookupPersonsIDs)
    {
      var dataObjectsByKey = RelationshipProvider.GetPeopleRelationships(lookupPersonsIDs);
      Dictionary<int, IEnumerable<IDbRelationship>> dbObjectsByKey = new Dictionary<int, IEnumerable<IDbRelationship>>();
      foreach (var dataObjects in dataObjectsByKey)
      {
        // ToList converts each group immediately, so the returned dictionary holds finished
        // objects, not deferred queries.
        var dbObjects = dataObjects.Value.Select(Get<IDbRelationship>).ToList();
        dbObjectsByKey.Add(dataObjects.Key, dbObjects);
      }
      return dbObjectsByKey;
    }
    public IDictionary<int, IEnumerable<int>> GetRelationshipsByPersonID(IList<int> lookupPersonsIDs)
    {
      // Only providers that also implement the reports interface support this lookup; for any
      // other provider an empty dictionary is returned.
      IRelationshipProviderForReports relationshipProvider = 
        RelationshipProvider as IRelationshipProviderForReports;

      if (relationshipProvider == null) { return new Dictionary<int, IEnumerable<int>>(); }

      IDictionary<int, IEnumerable<int>> lookupsByPerson = null;
      try
      {
        lookupsByPerson = relationshipProvider.GetRelationshipsByPersonID(lookupPersonsIDs);
      }
      catch (DataIsNotAvailableException e)
      {
        HandleException(e);
        lookupsByPerson = new Dictionary<int, IEnumerable<int>>();
      }
      return lookupsByPerson;
    }

    public IEnumerable<int> GetRelationshipIdsByNoteId(int noteId)
    {
      IEnumerable<int> relationshipIds = null;
      try
      {
        // The provider's IDs are exposed as an int sequence via Cast; when the data is not
        // available an empty sequence is returned.
        relationshipIds = _relationshipProvider.GetRelationshipIdsByNoteId(noteId).Cast<int>();
      }
      catch (DataIsNotAvailableException e)
      {
        HandleException(e);
        relationshipIds = Enumerable.Empty<int>();
      }
      return relationshipIds;
    }

    #endregion

    #region New generation of provider - Async

    public Task<IUpdatableSortedList<IDbRelationship>> GetRelationsByNature(int nature,
      bool sortByPerson1, bool isAscending = true)
    {
      // Chooses which person column joins to the person table, and so whose reversed full name
      // orders the list.
      string sortByID = sortByPerson1 ? NextDbRelationship.MetaData.Person1ID.Name :
        NextDbRelationship.MetaData.Person2ID.Name;

      List<JoinedTableDescription> joinedTables = new List<JoinedTableDescription>();

      // Joins the person table on its ID against the chosen relationship column, bringing in
      // FullNameReversed for sorting.
      var joinedTable = new JoinedTableDescription(NextDbPersonMetaData.Table.TableName,
        NextDbPersonMetaData.Table.TableName,
        new List<string>() { NextDbPerson.MetaData.FullNameReversed.Name },
        NextDbPerson.MetaData.ID.Name,
        NextDbRelationshipMetaData.Table.TableName,
        sortByID);

      joinedTables.Add(joinedTable);

      string filter = $"{NextDbRelationship.MetaData.Nature.Name} == ?";

      // Nature 7 additionally matches rows whose nature is 0; the single placeholder is still
      // bound to nature.
      if (nature == 7)
        filter += $" OR {NextDbRelationship.MetaData.Nature.Name} == 0";

      // The nature test is wrapped in parentheses so its OR does not bind to the null checks, and
      // rows missing either person are excluded.
      filter = $"({filter}) AND " +
        $"NOT ( {NextDbRelationship.MetaData.Person1ID.Name} IS NULL OR " +
        $"{NextDbRelationship.MetaData.Person2ID.Name} IS NULL )";

      // Qualified with the relationship table name so it is unambiguous next to the joined person
      // table.
      string idField = $"{NextDbRelationshipMetaData.Table.TableName}.{NextDbRelationship.MetaData.ID.Name}";
      var descriptor = new SortDescriptor(
        $"{NextDbPerson.MetaData.FullNameReversed.Name}",
        isAscending,
        SortDescriptorSortOrder.Primary,
        @"localized_caseinsensitive");

      // nature is the only parameter, filling the single "?" in the filter.
      return DataProvider.GetSorted(joinedTables,
        new List<SortDescriptor>() { descriptor }, filter, idField, nature).
        ContinueWith<IUpdatableSortedList<IDbRelationship>>(t => {
          // Rethrows the provider's own exception rather than the AggregateException wrapper, then
          // wraps the result in a live list that resolves IDs through Get and GetCached.
          if (t.Status == TaskStatus.Faulted) { throw t.Exception.InnerException; }
          return new UpdatableList<IDbRelationship>(t.Result,
          new AccessorsDbObjectProvider<IDbRelationship>(Get, GetCached),
          GetExceptionNotifyee());
        });
    }

    public Task<IUpdatableSortedList<IDbRelationship>> GetRelationsByNatureAndStatus(int? nature,
      int? status,
      bool sortByPerson1, bool isAscending = true,
      bool withMarriageFact = false,
      bool withDeathFact = false,
      bool withDivorceFact = false)
    {
      string sortByID = sortByPerson1 ? NextDbRelationship.MetaData.Person1ID.Name :
        NextDbRelationship.MetaData.Person2ID.Name;

      List<JoinedTableDescription> joinedTables = new List<JoinedTableDescription>();

      var joinedTable = new JoinedTableDescription(NextDbPersonMetaData.Table.TableName,
        NextDbPersonMetaData.Table.TableName,
        new List<string>() { NextDbPerson.MetaData.FullNameReversed.Name },
        NextDbPerson.MetaData.ID.Name,
        NextDbRelationshipMetaData.Table.TableName,
        sortByID);

      joinedTables.Add(joinedTable);

      string filter;

      // Holds at most nature and then status, in placeholder order; unused slots stay null. For
      // example, nature null and status 2 gives [2, null].
      object[] parameters = new object[2];
      int parameterIndex = 0;

      if (nature != null)
      {
        filter = $"{NextDbRelationship.MetaData.Nature.Name} == ?";
        parameters[parameterIndex++] = nature;
      }
      else
      {
        filter = "";
      }

      // A null nature never equals 7, so this applies only when the nature clause exists. With
      // nature 7 and status 2 the filter becomes "(Nature == ? OR Nature == 0) AND
      // Relationship.Status == ?" with parameters [7, 2].
      if (nature == 7)
        filter = $"({filter} OR {NextDbRelationship.MetaData.Nature.Name} == 0)";

      if (status != null)
      {
        // " AND " is added only when a nature clause precedes the status test.
        if (nature != null)
        {
          filter += " AND ";
        }
        parameters[parameterIndex++] = status;
        filter += $"{NextDbRelationshipMetaData.Table.TableName}.{NextDbRelationship.MetaData.Status.Name} == ?";
      }

      // With neither nature nor status, the filter is just the null-person check.
      if (filter.Length > 0)
      {
        filter = $"({filter}) AND ";
      }

      filter += 
        $"NOT ( {NextDbRelationship.MetaData.Person1ID.Name} IS NULL OR " +
        $"{NextDbRelationship.MetaData.Person2ID.Name} IS NULL )";

      // Joins facts linked to the relationship row and requires one with fact type 4 whose link
      // table is the relationship table's.
      if (withMarriageFact)
      {
        string factTableAlias = "Fact";
        joinedTable = new JoinedTableDescription(
          NextDbFactMetaData.Table.TableName, 
          factTableAlias,
          null,
          NextDbFact.MetaData.LinkID.Name,
          NextDbRelationshipMetaData.Table.TableName,
          NextDbRelationship.MetaData.ID.Name);

        joinedTables.Add(joinedTable);

        filter += $" AND ({factTableAlias}.{NextDbFact.MetaData.LinkTableID.Name} = {NextDbRelationshipMetaData.Table.LinkTableID} AND " +
          $"{factTableAlias}.{NextDbFact.MetaData.FactTypeID.Name} = 4)";
      }

      if (withDeathFact) 
      {
        // Each fact join needs its own alias; this one takes "Fact" only when the marriage join
        // has not already used it.
        string factTableAlias = withMarriageFact ? "Fact_DeathJoin" : "Fact";
        joinedTable = new JoinedTableDescription(
          NextDbFactMetaData.Table.TableName,
          factTableAlias,
          null,
          NextDbFact.MetaData.LinkID.Name,
          NextDbPersonMetaData.Table.TableName,
          NextDbPerson.MetaData.ID.Name);

        joinedTables.Add(joinedTable);

        // The opposite person to the sort column, checked through the EXISTS subquery.
        var condition = sortByPerson1 ? NextDbRelationship.MetaData.Person2ID.Name : NextDbRelationship.MetaData.Person1ID.Name;

        // Passes when the joined person has a fact of type 3 or when the opposite person has one,
        // found by a subquery that uses literal table names and link table 5.
        filter += $" AND ( " +
          $"({factTableAlias}.{NextDbFact.MetaData.LinkTableID.Name} = {NextDbPersonMetaData.Table.LinkTableID} AND " +
          $"{factTableAlias}.{NextDbFact.MetaData.FactTypeID.Name} = 3) OR " +
          $@"(EXISTS(SELECT 1 FROM Fact WHERE Fact.LinkTableID = 5 AND Fact.FactTypeID = 3 AND Fact.LinkID = Relationship.{condition}))" +
          $")";
      }
      if (withDivorceFact)
      {
        // "Fact" is free only when neither earlier join used it; otherwise this join uses its own
        // alias.
        string factTableAlias = (!withMarriageFact && !withDeathFact) ? "Fact" : "Fact_DivorceJoin";

        joinedTable = new JoinedTableDescription(
          NextDbFactMetaData.Table.TableName,
          factTableAlias,
          null,
          NextDbFact.MetaData.LinkID.Name,
          NextDbRelationshipMetaData.Table.TableName,
          NextDbRelationship.MetaData.ID.Name);

        joinedTables.Add(joinedTable);

        var condition = sortByPerson1 ? NextDbRelationship.MetaData.Person2ID.Name : NextDbRelationship.MetaData.Person1ID.Name;

        // Passes when the relationship has a fact of type 22 directly, or when a type-22 fact with
        // the relationship link table is linked to the opposite person's ID.
        filter += $" AND ( " +
          $"({factTableAlias}.{NextDbFact.MetaData.LinkTableID.Name} = {NextDbRelationshipMetaData.Table.LinkTableID} AND " +
          $"{factTableAlias}.{NextDbFact.MetaData.FactTypeID.Name} = 22) OR " +
          $@"(EXISTS(SELECT 1 FROM {NextDbFactMetaData.Table.TableName} WHERE {NextDbFactMetaData.Table.TableName}.{NextDbFact.MetaData.LinkTableID.Name} = {NextDbRelationshipMetaData.Table.LinkTableID} AND {NextDbFactMetaData.Table.TableName}.{NextDbFact.MetaData.FactTypeID.Name} = 22 AND {NextDbFactMetaData.Table.TableName}.LinkID = {NextDbRelationshipMetaData.Table.TableName}." + condition + $"))" +
          $")";
      }

      string idField = $"{NextDbRelationshipMetaData.Table.TableName}.{NextDbRelationship.MetaData.ID.Name}";
      var descriptor = new SortDescriptor(
        $"{NextDbPerson.MetaData.FullNameReversed.Name}",
        isAscending,
        SortDescriptorSortOrder.Primary,
        @"localized_caseinsensitive");

      // The whole parameters array is passed, including any unused null slots.
      return DataProvider.GetSorted(joinedTables,
        new List<SortDescriptor>() { descriptor }, filter, idField, parameters).
        ContinueWith<IUpdatableSortedList<IDbRelationship>>(t =>
        {
          // Same unwrapping and live-list wrapping as GetRelationsByNature.
          if (t.Status == TaskStatus.Faulted) { throw t.Exception.InnerException; }
          return new UpdatableList<IDbRelationship>(t.Result,
          new AccessorsDbObjectProvider<IDbRelationship>(Get, GetCached),
          GetExceptionNotifyee());
        });
    }

    #endregion
  }
}
