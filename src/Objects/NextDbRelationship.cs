/*
 * Wraps one relationship record's data object and implements IDbRelationship. Its properties read
 * and write named fields, and it forwards fact, note, child, media and source-link work to
 * managers reached through the relationship manager passed in. Changing a partner ID moves the
 * media and source totals of the relationship's facts from the old person's counts to the new
 * person's. For marriage facts, the preferred fact is kept in step on each partner whose preferred
 * relationship is this one. When the database is privatized and either partner is living, fact
 * queries return null, an empty list or zero.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
  /// <summary>
  /// This type contains all of the database information for a Relationship.
  /// </summary>
  public sealed class NextDbRelationship : NextDbUpdateCreateSyncRecord, IDbRelationship, IComparable
  {
    /// <summary>
    /// Fact type id that SetFactPreferred, ClearFactPreferred and Remove(IDbFact) compare against
    /// to decide whether the partners' own preferred facts must change too.
    /// </summary>
    private const int FactTypeMarriage = 4;

    /// <summary>
    /// Returned as DbDataManager, and the only route to NextDB and its person, fact, note, child,
    /// media and citation managers, so every query member depends on it.
    /// </summary>
    private VELBELIO.Data.NextDB.Managers.IDbRelationshipManager _manager;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="dataObj"></param>
    public NextDbRelationship(DF.DataObjects.IDataObject dataObj, VELBELIO.Data.NextDB.Managers.IDbRelationshipManager manager) : base(dataObj) {
      _manager = manager;
    }

    /// <summary>
    /// Returns the shared static MetaData, so all relationship instances report the same metadata
    /// object.
    /// </summary>
    protected override VELBELIO.Data.NextDB.IDbRecordMetaData GetMetaData()
    {
      return MetaData;
    }

    public override VELBELIO.Data.NextDB.Managers.IDbDataManager DbDataManager
    {
      get
      {
        return _manager;
      }
    }

    /// <summary>
    /// Sums MediaLinkedCount over the list; an empty list gives 0, and facts with 2 and 3 give 5.
    /// </summary>
    private int GetMediaCount(IList<IDbFact> facts)
    {
      int count = 0;
      foreach (IDbFact fact in facts)
      {
        count += fact.MediaLinkedCount;
      }
      return count;
    }

    /// <summary>
    /// Sums SourceCount over the list the same way; an empty list gives 0.
    /// </summary>
    private int GetSourceCount(IList<IDbFact> facts)
    {
      int count = 0;
      foreach (IDbFact fact in facts)
      {
        count += fact.SourceCount;
      }
      return count;
    }

    /// <summary>
    /// Applies signed deltas to one person. IDs of zero or below are skipped, as is a person the
    /// manager cannot find. The person is saved only when at least one delta is nonzero.
    /// </summary>
    private void UpdatePersonCounts(int personID, int mediaCount, int sourceCount)
    {
      if (personID > 0)
      {
        IDbPerson person = _manager.NextDB.DbPersonManager.Get(personID);
        if (person == null)
          return;
        if (mediaCount != 0)
          person.MediaIndirectlyLinkedCount += mediaCount;
        if (sourceCount != 0)
          person.SourceCount += sourceCount;
        if (mediaCount != 0 || sourceCount != 0)
          person.Save();
      }
    }

    #region IDbRelationship Members

    int IDbRelationship.Person1ID
    {
      // A missing ID reads as 0, and the setter stores null for 0, so 0 means no partner in both
      // directions.
      get => GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
      set
      {
        // Totals come from Facts, which is empty when privatized with a living partner, so the
        // moved amounts are then 0.
        IList<IDbFact> facts = ((IDbRelationship)this).Facts;
        int mediaCount = GetMediaCount(facts);
        int sourceCount = GetSourceCount(facts);
        // The old ID must be read before the field is overwritten. Example: facts totalling media
        // 3 and sources 2, with the ID changing from 10 to 20: person 10 gets -3 and -2 and is
        // saved, then person 20 gets +3 and +2. Setting 0 stores null, and the second call does
        // nothing, so the totals are only removed.
        UpdatePersonCounts(GetNInt32Data(ColumnTitlePerson1ID) ?? 0, -mediaCount, -sourceCount);
        DataObject.Fields[ColumnTitlePerson1ID] = (value != 0) ? (int?)value : null;
        UpdatePersonCounts(value, mediaCount, sourceCount);
      }
    }

    int IDbRelationship.Person2ID
    {
      get => GetNInt32Data(ColumnTitlePerson2ID) ?? 0;
      set
      {
        // Same transfer as Person1ID, applied to the second partner's field.
        IList<IDbFact> facts = ((IDbRelationship)this).Facts;
        int mediaCount = GetMediaCount(facts);
        int sourceCount = GetSourceCount(facts);
        UpdatePersonCounts(GetNInt32Data(ColumnTitlePerson2ID) ?? 0, -mediaCount, -sourceCount);
        DataObject.Fields[ColumnTitlePerson2ID] = (value != 0) ? (int?)value : null;
        UpdatePersonCounts(value, mediaCount, sourceCount);
      }
    }

    int IDbRelationship.Status
    {
      get { return GetInt32Data(ColumnTitleStatus); }
      set { DataObject.Fields[ColumnTitleStatus] = value; }
    }

    int IDbRelationship.Nature
    {
      get { return GetInt32Data(ColumnTitleNature); }
      set { DataObject.Fields[ColumnTitleNature] = value; }
    }

    int IDbRelationship.Order1
    {
      get { return GetInt32Data(ColumnTitleOrder1); }
      set { DataObject.Fields[ColumnTitleOrder1] = value; }
    }

    int IDbRelationship.Order2
    {
      get { return GetInt32Data(ColumnTitleOrder2); }
      set { DataObject.Fields[ColumnTitleOrder2] = value; }
    }

    bool IDbRelationship.Private
    {
      // Unlike the other properties, read and written by field position 8 rather than by a column
      // title.
      get { return GetData<bool>(8); }
      set { SetData(8, value); }
    }

    /// <summary>
    /// A partner is updated only when their PreferredRelationshipId equals this record's ID, so a
    /// person who prefers another relationship keeps their own preferred marriage. The fact manager
    /// call then runs for every fact type, and its result is returned.
    /// </summary>
    bool IDbRelationship.SetFactPreferred(IDbFact fact)
    {
      // if marriage, set preferred fact on Persons
      if (fact.FactTypeId == FactTypeMarriage)
      {
        int person1ID = GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
        int person2ID = GetNInt32Data(ColumnTitlePerson2ID) ?? 0;
        if (person1ID > 0)
        {
          IDbPerson person = _manager.NextDB.DbPersonManager.Get(person1ID);
          if (person != null && person.PreferredRelationshipId == this.ID)
            person.SetFactPreferred(fact);
        }
        if (person2ID > 0)
        {
          IDbPerson person = _manager.NextDB.DbPersonManager.Get(person2ID);
          if (person != null && person.PreferredRelationshipId == this.ID)
            person.SetFactPreferred(fact);
        }
      }
      return _manager.NextDB.DbFactManager.SetFactPreferred(this, fact);
    }

    /// <summary>
    /// Mirrors SetFactPreferred: partners whose preferred relationship is this one clear their
    /// marriage preference first, then the fact manager clears it here for any fact type.
    /// </summary>
    bool IDbRelationship.ClearFactPreferred(int factTypeId)
    {
      // if marriage, clear Relationship on Persons
      if (factTypeId == FactTypeMarriage)
      {
        int person1ID = GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
        int person2ID = GetNInt32Data(ColumnTitlePerson2ID) ?? 0;
        if (person1ID > 0)
        {
          IDbPerson person = _manager.NextDB.DbPersonManager.Get(person1ID);
          if (person != null && person.PreferredRelationshipId == this.ID)
            person.ClearFactPreferred(factTypeId);
        }
        if (person2ID > 0)
        {
          IDbPerson person = _manager.NextDB.DbPersonManager.Get(person2ID);
          if (person != null && person.PreferredRelationshipId == this.ID)
            person.ClearFactPreferred(factTypeId);
        }
      }
      return _manager.NextDB.DbFactManager.ClearFactPreferred(this, factTypeId);
    }

    IDbFact IDbRelationship.GetFactPreferred(int factTypeId)
    {
      // Returns null instead of a fact when privatized and either partner is living.
      if (_manager.NextDB.IsPrivitized && ((IDbRelationship)this).IsLivingPersonInRelationship)
        return null;
      return _manager.NextDB.DbFactManager.GetFactPreferred(this, factTypeId);
    }

    IList<IDbFact> IDbRelationship.GetFacts(int factTypeId)
    {
      // The same privacy rule gives a fresh empty list instead of the filtered facts.
      if (_manager.NextDB.IsPrivitized && ((IDbRelationship)this).IsLivingPersonInRelationship)
        return new List<IDbFact>();
      return _manager.NextDB.DbFactManager.GetFacts(this, new int[1] { factTypeId });
    }

    bool IDbRelationship.IsLivingPersonInRelationship
    {
      get
      {
        int person1ID = GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
        int person2ID = GetNInt32Data(ColumnTitlePerson2ID) ?? 0;
        // A person who cannot be found counts as not living through the null-conditional
        // comparison. The second partner is looked up only when the first is not living.
        return (person1ID > 0 && _manager.NextDB.DbPersonManager.Get(person1ID)?.IsLiving(true) == true)
            || (person2ID > 0 && _manager.NextDB.DbPersonManager.Get(person2ID)?.IsLiving(true) == true);
      }
    }

    IDbFact IDbRelationship.CreateFact(int id, int factType)
    {
      return _manager.NextDB.DbFactManager.CreateFact(this, id, factType);
    }

    IDbFact IDbRelationship.CreateFactPreferred(int id, int factType, bool firstFactOfType)
    {
      // The manager takes the id last, after the type and the first-of-type flag.
      return _manager.NextDB.DbFactManager.CreateFactPreferred(this, factType, firstFactOfType, id);
    }

    bool IDbRelationship.AddFact(IDbFact fact)
    {
      return _manager.NextDB.DbFactManager.AddFact(this, fact);
    }

    IDbNote IDbRelationship.CreateNote()
    {
      return _manager.NextDB.DbNoteManager.CreateNote(this);
    }

    IList<IDbFact> IDbRelationship.Facts
    {
      get
      {
        if (_manager.NextDB.IsPrivitized && ((IDbRelationship)this).IsLivingPersonInRelationship)
          return new List<IDbFact>();
        return _manager.NextDB.DbFactManager.GetFacts(this);
      }
    }

    int IDbRelationship.FactCount
    {
      get
      {
        if (_manager.NextDB.IsPrivitized && ((IDbRelationship)this).IsLivingPersonInRelationship)
          return 0;
        return _manager.NextDB.DbFactManager.GetFactCount(this);
      }
    }

    IList<IDbFact> IDbRelationship.PreferredFacts
    {
      get
      {
        if (_manager.NextDB.IsPrivitized && ((IDbRelationship)this).IsLivingPersonInRelationship)
          return new List<IDbFact>();
        return _manager.NextDB.DbFactManager.GetPreferredFacts(this);
      }
    }

    IList<IDbNote> IDbRelationship.Notes
    {
      get { return _manager.NextDB.DbNoteManager.GetNotes(this); }
    }

    /// <summary>
    /// Clears each partner's preferred marriage when it is this very fact, and subtracts the fact's
    /// SourceCount from each partner found, whatever its type. It then detaches the fact and always
    /// returns true.
    /// </summary>
    bool IDbRelationship.Remove(IDbFact fact)
    {
      IDbPerson person1 = null, person2 = null;

      // Partner IDs come through the property getters, so 0 (no partner) skips the lookup.
      if (((IDbRelationship)this).Person1ID > 0)
      {
        person1 = _manager.NextDB.DbPersonManager.Get(((IDbRelationship)this).Person1ID);
        if (person1 != null && fact.FactTypeId == FactTypeMarriage)
        {
          IDbFact factPreferred = person1.GetFactPreferred(FactTypeMarriage);
          if (factPreferred != null && factPreferred.ID == fact.ID)
            person1.ClearFactPreferred(FactTypeMarriage);
        }
      }
      if (((IDbRelationship)this).Person2ID > 0)
      {
        person2 = _manager.NextDB.DbPersonManager.Get(((IDbRelationship)this).Person2ID);
        if (person2 != null && fact.FactTypeId == FactTypeMarriage)
        {
          IDbFact factPreferred = person2.GetFactPreferred(FactTypeMarriage);
          if (factPreferred != null && factPreferred.ID == fact.ID)
            person2.ClearFactPreferred(FactTypeMarriage);
        }
      }
      // update Person source count
      if (person1 != null)
        person1.SourceCount -= fact.SourceCount;
      if (person2 != null)
        person2.SourceCount -= fact.SourceCount;

      // The fact row is kept and saved with zeroed link and table ids rather than deleted.
      fact.LinkId = 0;
      fact.TableId = 0;
      fact.Save();
      return true;
    }

    bool IDbRelationship.Remove(IDbNote note)
    {
      return _manager.NextDB.DbNoteManager.RemoveObject(note);
    }

    IList<IDbChildRelationship> IDbRelationship.ChildRelationships
    {
      get { return _manager.NextDB.DbChildRelationshipManager.GetChildRelationships(this); }
    }

    IDbChildRelationship IDbRelationship.CreateChildRelationship(IDbPerson person)
    {
      return _manager.NextDB.DbChildRelationshipManager.CreateChildRelationship(person, this);
    }

    IDbChildRelationship IDbRelationship.CreateChildRelationship(IDbPerson person, bool isPrivate, int order, int? nature1, int? nature2)
    {
      return _manager.NextDB.DbChildRelationshipManager.CreateChildRelationship(person, this, isPrivate, order, nature1, nature2);
    }

    bool IDbRelationship.Remove(IDbChildRelationship child)
    {
      return _manager.NextDB.DbChildRelationshipManager.RemoveObject(child);
    }

    IDbMediaFile IDbRelationship.CreateMediaFile()
    {
      return _manager.NextDB.DbMediaFileManager.CreateMediaFile(this, -1);
    }

    bool IDbRelationship.AddMediaFile(IDbMediaFile mediaFile, int order)
    {
      return _manager.NextDB.DbMediaLinkManager.AddMediaFile(this, mediaFile, order);
    }

    /// <summary>
    /// Adds amount, which may be negative, to the indirectly linked media count of each partner
    /// present, through UpdatePersonCounts.
    /// </summary>
    public void UpdateMediaCounts(int amount)
    {
      // Example: amount -1 with both partners present makes two lookups, gives each person -1 and
      // saves each. A missing partner is skipped, and 0 saves nothing.
      UpdatePersonCounts(GetNInt32Data(ColumnTitlePerson1ID) ?? 0, amount, 0);
      UpdatePersonCounts(GetNInt32Data(ColumnTitlePerson2ID) ?? 0, amount, 0);
    }

    void IDbRelationship.Remove(IDbMediaFile mediaFile)
    {
      _manager.NextDB.DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
    }

    IList<long> IDbRelationship.MediaFilesIds(bool includePrivate)
    {
      return _manager.NextDB.DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
    }

    IList<IDbMediaFile> IDbRelationship.MediaFiles
    {
      get { return _manager.NextDB.DbMediaFileManager.GetMediaFiles(this); }
    }

    IDbMediaLink IDbRelationship.GetMediaLink(int mediaId)
    {
      return _manager.NextDB.DbMediaLinkManager.GetMediaLink(mediaId, this);
    }

    IList<IDbSourceLink> IDbRelationship.AssociatedSourceLinks
    {
      get { return _manager.NextDB.DbCitationLinkManager.GetAssociatedSourceLinks(this); }
    }

    #endregion

    #region IComparable Members

    int IComparable.CompareTo(object obj)
    {
      // A null argument, or any object that is not an IDbRelationship, fails this cast and throws
      // ArgumentException.
      IDbRelationship relationship = obj as IDbRelationship;
      if (relationship != null)
        return this.ToString().CompareTo(relationship.ToString());
      else
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
        throw new System.ArgumentException(sb.ToString());
      }
    }

    #endregion

    #region Column names

    /// <summary>
    /// Keys used to index DataObject.Fields and the typed getters; renaming one changes which
    /// stored field is read.
    /// </summary>
    public const string ColumnTitlePerson1ID = "Person1ID";
    public const string ColumnTitlePerson2ID = "Person2ID";
    public const string ColumnTitleRelType = "RelType";
    public const string ColumnTitleStatus = "Status";
    public const string ColumnTitleNature = "Nature";
    public const string ColumnTitleOrder1 = "Order1";
    public const string ColumnTitleOrder2 = "Order2";
    public const string ColumnTitlePrivate = "Private";
    public const string ColumnTitleUID = "UID";

    #endregion

    /// <summary>
    /// Static and shared by every instance through GetMetaData.
    /// </summary>
    public static NextDbRelationshipMetaData MetaData = new NextDbRelationshipMetaData();
  }
}
