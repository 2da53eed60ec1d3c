/*
 * Wraps one fact row held in an IDataObject and exposes it through IDbFact, IDbSourceCounter,
 * IDbMediaCounter and IDbLinkObject. Scalar properties read and write named columns directly on
 * the data object. Related items such as fact types, places, media, notes and sources are fetched
 * or changed by delegating to managers, reached through the IDbFactManager passed to the
 * constructor. A fact points at its owner through the LinkID and LinkTableID pair, and the up-link
 * members use that pair to find the owning person or relationship. Media counts are packed into
 * one integer column, the direct count in the low 16 bits and the indirect count in bits 16 to 30.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using TaldaTor.Shared;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Tables;

namespace VELBELIO.Data.NextDB.Objects
{
  public class NextDbFact : NextDbRecord, IDbFact
  {
    public long SyncVersion
    {
      get { return IntegralUnboxing.ToInt64(DataObject["SyncVersion"]); }
      set { DataObject["SyncVersion"] = value; }
    }

    public const string ColumnTitleId = "ID";
    public const string ColumnTitleLinkID = "LinkID";
    public const string ColumnTitleLinkTableID = "LinkTableID";
    public const string ColumnTitleFactTypeID = "FactTypeID";
    public const string ColumnTitlePrivate = "Private";
    public const string ColumnTitlePreferred = "Preferred";
    public const string ColumnTitleDate = "Date";
    public const string ColumnTitleDateSort1 = "DateSort1";
    public const string ColumnTitleDateSort2 = "DateSort2";
    public const string ColumnTitleDateModifier1 = "DateModifier1";
    public const string ColumnTitleDateModifier2 = "DateModifier2";
    public const string ColumnTitlePlaceID = "PlaceID";
    public const string ColumnTitleText = "Text";
    public const string ColumnTitleMediaLinkedCounts = "MediaLinkedCounts";
    public const string ColumnTitleSourceLinkedCounts = "SourceLinkedCounts";
    public const string ColumnTitleCreateDate = "CreateDate";
    public const string ColumnTitleUpdateDate = "UpdateDate";
    public const string ColumnTitleStatus = "Status";
    public const string ColumnTitleUID = "Status";

    /// <summary>
    /// Hides the base metadata with one instance shared by every fact; GetMetaData returns it so
    /// that base record logic works against the fact columns.
    /// </summary>
    public new static NextDbFactMetaData MetaData = new NextDbFactMetaData();

    private IDbFactManager _manager;

    /// <summary>
    /// The manager is kept for the object's lifetime and is the route to every other manager
    /// through its NextDB property; the data object holds the row values.
    /// </summary>
    public NextDbFact(IDataObject factObj, IDbFactManager manager)
      : base(factObj)
    {
      _manager = manager;
    }

    protected override IDbRecordMetaData GetMetaData()
    {
      return MetaData;
    }

    public override IDbDataManager DbDataManager
    {
      get
      {
        return _manager;
      }
    }

    public override DateTime CreateDate
    {
      get
      {
        return (DateTime)this.DataObject.Fields[ColumnTitleCreateDate];
      }
      set
      {
        this.DataObject.Fields[ColumnTitleCreateDate] = value;
      }
    }

    public override DateTime UpdateDate
    {
      get
      {
        return (DateTime)this.DataObject.Fields[ColumnTitleUpdateDate];
      }
      set
      {
        this.DataObject.Fields[ColumnTitleUpdateDate] = value;
      }
    }

    #region IDbFact Members

    int IDbFact.FactTypeId
    {
      get { return this.DataObject.Fields[ColumnTitleFactTypeID].ToInt32(); }
      // Stored widened to long; the getter converts it back with ToInt32.
      set { this.DataObject.Fields[ColumnTitleFactTypeID] = (long)value; }
    }

    IDbFactType IDbFact.FactType
    {
      // Resolved through the fact type manager on every read; the setter stores only the type's
      // ID.
      get { return DbDataManager.NextDB.DbFactTypeManager.Get((this as IDbFact).FactTypeId); }
      set { (this as IDbFact).FactTypeId = value.ID; }
    }

    bool IDbFact.IsPreferred
    {
      get { return this.DataObject.Fields[ColumnTitlePreferred].ToBool(); }
      set
      {
        // Setting true is handed to the manager's SetFactPreferred with this fact, while setting
        // false only clears this record's own column through Preferred.
        if (value)
        {
          _manager.SetFactPreferred(this);
        }
        else
        {
          Preferred = false;
        }
      }
    }

    /// <summary>
    /// Writes the Preferred column directly, without going through the manager.
    /// </summary>
    internal bool Preferred
    {
      get { return this.DataObject.Fields[ColumnTitlePreferred].ToBool(); }
      set { this.SetData(eCols.Preferred, value); }
    }

    string IDbFact.Date
    {
      get { return this.GetData<string>(eCols.Date); }
      set
      {
        // The raw text is always stored first, then the four sort and modifier columns are derived
        // from it so that date ordering uses the validated values.
        this.SetData(eCols.Date, value);
        if (!string.IsNullOrWhiteSpace(value))
        {
          var rdate = value.DecodeDate();
          var v = DateValidator.Validate(rdate);

          Date date1 = v.Item1;
          DateRange date2 = v.Item2;
          // Validate returns a pair, Item1 a single date and Item2 a range; either may be null,
          // and a null writes null to its two columns. The second sort key and modifier come from
          // the range's end.
          this.DataObject.Fields[ColumnTitleDateSort1] = date1 == null ? (uint?)null : date1.SortDate;
          this.DataObject.Fields[ColumnTitleDateModifier1] = date1?.SortModifier;
          this.DataObject.Fields[ColumnTitleDateSort2] = date2 == null ? (uint?)null : date2.End.SortDate;
          this.DataObject.Fields[ColumnTitleDateModifier2] = date2?.End.SortModifier;
        }
        else
        {
          // A null, empty or whitespace-only date clears all four derived columns, so no sort keys
          // from an earlier date remain.
          this.DataObject.Fields[ColumnTitleDateSort1] = null;
          this.DataObject.Fields[ColumnTitleDateModifier1] = null;
          this.DataObject.Fields[ColumnTitleDateSort2] = null;
          this.DataObject.Fields[ColumnTitleDateModifier2] = null;
        }
      }
    }

    IDbPlace IDbFact.Place
    {
      get { return _manager.NextDB.DbPlaceManager.Get((this as IDbFact).PlaceID); }
      // A null place is stored as ID 0, which the PlaceID setter in turn writes as a null column.
      set { (this as IDbFact).PlaceID = (value == null) ? 0 : value.ID; }
    }

    int IDbFact.PlaceID
    {
      // Zero and null mean the same here: a null column reads as 0 and setting 0 writes null.
      // Example: setting 42 stores 42, while setting 0 stores null and reads back as 0.
      get { return this.DataObject.Fields[ColumnTitlePlaceID].ToNInt32() ?? 0; }
      set { this.DataObject.Fields[ColumnTitlePlaceID] = (value == 0) ? (int?)null : (int?)value; }
    }

    string IDbFact.Text
    {
      // Text and Status never return null: a null column reads as empty, and a null assignment is
      // stored as empty.
      get { return this.GetData<string>(eCols.Text) ?? string.Empty; }
      set { this.SetData(eCols.Text, value ?? string.Empty); }
    }

    bool IDbFact.Private
    {
      get { return this.DataObject.Fields[ColumnTitlePrivate].ToBool(); }
      set { this.SetData(eCols.Private, value); }
    }

    string IDbFact.Status
    {
      get { return this.GetData<string>(eCols.Status) ?? string.Empty; }
      set { this.SetData(eCols.Status, value ?? string.Empty); }
    }

    IDbMediaFile IDbFact.CreateMediaFile()
    {
      return _manager.NextDB.DbMediaFileManager.CreateMediaFile(this, -1);
    }

    bool IDbFact.AddMediaFile(IDbMediaFile mediaFile)
    {
      return _manager.NextDB.DbMediaLinkManager.AddMediaFile(this, mediaFile, -1);
    }

    void IDbFact.Remove(IDbMediaFile mediaFile)
    {
      _manager.NextDB.DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
    }

    void IDbFact.Attach(IDbDataObject dataObject)
    {
      // Points this fact at its owner by the owner's ID and its table's link ID, then saves at
      // once, so Attach persists the record.
      this.SetData(eCols.LinkID, dataObject.ID);
      this.SetData(eCols.LinkTableID, dataObject.Table.LinkTableID);
      this.Save();
    }

    IList<long> IDbFact.MediaFilesIds(bool includePrivate)
    {
      return _manager.NextDB.DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
    }

    IList<IDbMediaFile> IDbFact.MediaFiles
    {
      get { return _manager.NextDB.DbMediaFileManager.GetMediaFiles(this); }
    }

    IDbMediaLink IDbFact.GetMediaLink(int mediaId)
    {
      return _manager.NextDB.DbMediaLinkManager.GetMediaLink(mediaId, this);
    }

    IList<IDbNote> IDbFact.Notes
    {
      get { return _manager.NextDB.DbNoteManager.GetNotes(this); }
    }

    IDbNote IDbFact.CreateNote()
    {
      return _manager.NextDB.DbNoteManager.CreateNote(this);
    }

    bool IDbFact.AddPlace(IDbPlace place)
    {
      return _manager.AddPlace(place, this);
    }

    bool IDbFact.Remove(IDbNote note)
    {
      return _manager.NextDB.DbNoteManager.RemoveObject(note);
    }

    #region IDbSourceCounter

    IList<IDbSource> IDbFact.Sources
    {
      get { return _manager.NextDB.DbCitationLinkManager.GetSources(this); }
    }

    IDbSourceLink IDbFact.GetSourceLink(IDbSource source)
    {
      return _manager.NextDB.DbCitationLinkManager.GetSourceLink(source, this);
    }

    bool IDbFact.AddSource(IDbSource source)
    {
      return _manager.NextDB.DbCitationLinkManager.AddSource(this, source);
    }

    IDbSource IDbFact.CreateSource()
    {
      return _manager.NextDB.DbCitationManager.CreateSource(this);
    }

    bool IDbFact.Remove(IDbSource source)
    {
      return _manager.NextDB.DbCitationLinkManager.RemoveSource(this, source);
    }

    IList<IDbRelationship> IDbFact.AssociatedRelationships
    {
      get
      {
        var ret = new List<IDbRelationship>();
        // The manager returns a single associated object. Each of these three properties keeps it
        // only if it has the requested type, so each list holds zero or one item.
        var associated = _manager.GetAssociatedObject(this) as IDbRelationship;
        if (associated != null)
        {
          ret.Add(associated);
        }
        return ret;
      }
    }

    IList<IDbPerson> IDbFact.AssociatedPeople
    {
      get
      {
        var ret = new List<IDbPerson>();
        var associated = _manager.GetAssociatedObject(this) as IDbPerson;
        if (associated != null)
        {
          ret.Add(associated);
        }
        return ret;
      }
    }

    IList<IDbPlace> IDbFact.AssociatedPlaces
    {
      get
      {
        var ret = new List<IDbPlace>();
        var associated = _manager.GetAssociatedObject(this) as IDbPlace;
        if (associated != null)
        {
          ret.Add(associated);
        }
        return ret;
      }
    }

    System.Collections.Generic.IList<IDbSourceCounter> IDbSourceCounter.UpLinkedSourceCounterObjects
    {
      get
      {
        int p1Id = (this as IDbLinkObject).TableId;
        int p2Id = (this as IDbLinkObject).LinkId;

        var ret = new List<IDbSourceCounter>();

        // The owner is identified by LinkTableID: a person owner yields that person, a
        // relationship owner yields each partner whose ID is above 0, and any other table yields
        // an empty list.
        if (p1Id == NextDbPersonMetaData.Table.LinkTableID)
        {
          var obj = _manager.NextDB.DbPersonManager.Get(p2Id) as IDbSourceCounter;

          if (obj != null)
          {
            ret.Add(obj);
          }
        }
        else
          if (p1Id == NextDbRelationshipMetaData.Table.LinkTableID)
          {
            var obj = _manager.NextDB.DbRelationshipManager.Get(p2Id);

            if (obj != null)
            {
              if (obj.Person1ID > 0)
              {
                var p = _manager.NextDB.DbPersonManager.Get(obj.Person1ID) as IDbSourceCounter;

                if (p != null)
                {
                  ret.Add(p);
                }
              }
              if (obj.Person2ID > 0)
              {
                var p = _manager.NextDB.DbPersonManager.Get(obj.Person2ID) as IDbSourceCounter;
                if (p != null)
                {
                  ret.Add(p);
                }
              }
            }
          }
          return ret;
      }
    }

    int IDbSourceCounter.SourceCount
    {
      get
      {
        // Only the low 16 bits of the column hold the source count.
        return this.GetInt32Data(ColumnTitleSourceLinkedCounts) & 0x0000FFFF;
      }
      set
      {
        // Keeps bits 16 to 30, puts the new count truncated to 16 bits into the low half, and
        // saves at once. Example: setting 70000 stores 70000 & 0xFFFF, which is 4464.
        this.DataObject.Fields[ColumnTitleSourceLinkedCounts] = (this.GetInt32Data(ColumnTitleSourceLinkedCounts) & unchecked((int)0x7FFF0000)) | (value & 0x0000FFFF);
        this.Save();
      }
    }


    #endregion IDbSourceCounter

    IList<IDbMediaCounter> IDbMediaCounter.UpLinkedMediaCounterObjects
    {
      get
      {
        var l = new System.Collections.Generic.List<IDbMediaCounter>();

        // Follows the same owner rules as the source counter list, but reads LinkID straight from
        // its column.
        if ((this as IDbLinkObject).TableId == NextDbPersonMetaData.Table.LinkTableID)
        {
          l.Add(_manager.NextDB.DbPersonManager.Get(this.GetInt32Data(ColumnTitleLinkID)));
        }
        else
          if ((this as IDbLinkObject).TableId == NextDbRelationshipMetaData.Table.LinkTableID)
          {
            var obj = _manager.NextDB.DbRelationshipManager.Get(this.GetInt32Data(ColumnTitleLinkID));
            if (obj != null)
            {
              if (obj.Person1ID > 0)
              {
                l.Add(_manager.NextDB.DbPersonManager.Get(obj.Person1ID));
              }
              if (obj.Person2ID > 0)
              {
                l.Add(_manager.NextDB.DbPersonManager.Get(obj.Person2ID));
              }
            }
          }

        return l;
      }
    }

    int IDbMediaCounter.MediaDirectlyLinkedCount
    {
      get
      {
        // Direct count is bits 0 to 15. Example: a stored 0x00030005 reads as 5 direct and 3
        // indirect, so MediaLinkedCount is 8.
        return this.GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x0000FFFF;
      }
      set
      {
        // Preserves the indirect half and replaces the direct half; unlike SourceCount, this
        // setter does not save.
        this.DataObject.Fields[ColumnTitleMediaLinkedCounts] = (this.GetInt32Data(ColumnTitleMediaLinkedCounts) & unchecked((int)0x7FFF0000)) | (value & 0x0000FFFF);
      }
    }

    int IDbMediaCounter.MediaIndirectlyLinkedCount
    {
      get
      {
        // Masks bits 16 to 30, then shifts them down 16 places to get the indirect count.
        return (this.GetInt32Data(ColumnTitleMediaLinkedCounts) & unchecked((int)0x7FFF0000)) >> 16;
      }
      set
      {
        // Keeps the low 16 bits, truncates the new value to 15 bits and shifts it into bits 16 to
        // 30. Bit 31 is therefore always clear, and the stored int stays non-negative.
        this.DataObject.Fields[ColumnTitleMediaLinkedCounts] = (this.GetInt32Data(ColumnTitleMediaLinkedCounts) & unchecked((int)0xFFFF)) | ((value & 0x00007fff) << 16);
      }
    }

    int IDbMediaCounter.MediaLinkedCount
    {
      get { return (this as IDbMediaCounter).MediaDirectlyLinkedCount + (this as IDbMediaCounter).MediaIndirectlyLinkedCount; }
    }

    bool IDbMediaCounter.HasLinkedMedia
    {
      get
      {
        return (this as IDbMediaCounter).MediaLinkedCount > 0;
      }
    }

    int IDbLinkObject.LinkId
    {
      get
      {
        return this.GetInt32Data(ColumnTitleLinkID);
      }
      set
      {
        // Stored widened to long and read back through GetInt32Data.
        this.DataObject.Fields[ColumnTitleLinkID] = (long)value;
      }
    }

    int IDbLinkObject.TableId
    {
      get
      {
        return this.GetInt32Data(ColumnTitleLinkTableID);
      }
      set
      {
        this.DataObject.Fields[ColumnTitleLinkTableID] = value;
      }
    }

    IDbDataObject IDbLinkObject.LinkedDataObject
    {
      get
      {
        // The manager resolves the owner from this fact's link pair.
        return _manager.GetLinkedObject(this);
      }
      // Assigning goes through Attach, so it also saves the record immediately.
      set
      {
        (this as IDbFact).Attach(value);
      }
    }

    #endregion IDbFact Members

    #region IComparable Members

    int IComparable.CompareTo(object obj)
    {
      // Facts are ordered by their ToString text. Null or any object that is not an IDbFact throws
      // ArgumentException, since the as cast yields null in both cases.
      IDbFact other = obj as IDbFact;
      if (other != null)
        return this.ToString().CompareTo(other.ToString());
      else
      {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
        throw new ArgumentException(sb.ToString());
      }
    }

    #endregion IComparable Members
  }
}
