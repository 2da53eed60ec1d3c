/*
 * Wraps one person row, held in a data object's field dictionary, and exposes it through the
 * person, media-counter and source-counter interfaces. Facts, relationships, media, tasks, notes
 * and web links are fetched or changed through the managers reached from the person manager given
 * to the constructor. The name, sex, birth, death and marriage details of the preferred facts are
 * copied into columns of this row, so they can be read and sorted without loading facts. When the
 * owning store reports it is privatized and IsLiving judges the person living, most fact, date and
 * place getters hide everything except name and sex. IsLiving decides this from the cached dates,
 * death-related facts and, if needed, the preferred spouse or the parents of the preferred child
 * relationship.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

using Newtonsoft.Json;

using VELBELIO.Shared;

using GuidUnboxing = VELBELIO.Data.DF.Utils.GuidUnboxing;
using NInt32Unboxing = VELBELIO.Data.DF.Utils.NInt32Unboxing;
using IntegralUnboxing = VELBELIO.Data.DF.Utils.IntegralUnboxing;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.FenriLin;
using VELBELIO.Data.FenriLin.Managers;
using VELBELIO.Data.FenriLin.Utils;

namespace VELBELIO.Data.FenriLin.Objects
{
  public sealed class FenriLinPerson : FenriLinUpdateCreateSyncRecord, IDbPerson, IComparable, IDbMediaCounter, IDbSourceCounter
  {
    /// <summary>
    /// Keys into DataObject.Fields; the getters and setters below read and write the row only
    /// through these names, so renaming one changes which stored value each property sees.
    /// </summary>
    public const string ColumnTitleGUID = "PersonGUID";
    public const string ColumnTitlePrivate = "Private";
    public const string ColumnTitleTitle = "Title";
    public const string ColumnTitleGivenName = "GivenName";
    public const string ColumnTitleFamilyName = "FamilyName";
    public const string ColumnTitleNameSuffix = "NameSuffix";
    public const string ColumnTitleFullName = "FullName";
    public const string ColumnTitleFullNameReversed = "FullNameReversed";
    public const string ColumnTitleNameFactID = "NameFactID";
    public const string ColumnTitleSex = "Sex";
    public const string ColumnTitleSexFactID = "SexFactID";
    public const string ColumnTitleBirthDate = "BirthDate";
    public const string ColumnTitleBirthDateSort1 = "BirthDateSort1";
    public const string ColumnTitleBirthDateSort2 = "BirthDateSort2";
    public const string ColumnTitleBirthDateModifier1 = "BirthDateModifier1";
    public const string ColumnTitleBirthDateModifier2 = "BirthDateModifier2";
    public const string ColumnTitleBirthDateYear = "BirthDateYear";
    public const string ColumnTitleBirthPlace = "BirthPlace";
    public const string ColumnTitleBirthPlaceID = "BirthPlaceID";
    public const string ColumnTitleBirthFactID = "BirthFactID";
    public const string ColumnTitleDeathDate = "DeathDate";
    public const string ColumnTitleDeathDateSort1 = "DeathDateSort1";
    public const string ColumnTitleDeathDateSort2 = "DeathDateSort2";
    public const string ColumnTitleDeathDateModifier1 = "DeathDateModifier1";
    public const string ColumnTitleDeathDateModifier2 = "DeathDateModifier2";
    public const string ColumnTitleDeathDateYear = "DeathDateYear";
    public const string ColumnTitleDeathPlace = "DeathPlace";
    public const string ColumnTitleDeathPlaceID = "DeathPlaceID";
    public const string ColumnTitleDeathFactID = "DeathFactID";
    public const string ColumnTitleMarriageDate = "MarriageDate";
    public const string ColumnTitleMarriageDateSort1 = "MarriageDateSort1";
    public const string ColumnTitleMarriageDateSort2 = "MarriageDateSort2";
    public const string ColumnTitleMarriageDateModifier1 = "MarriageDateModifier1";
    public const string ColumnTitleMarriageDateModifier2 = "MarriageDateModifier2";
    public const string ColumnTitleMarriageDateYear = "MarriageDateYear";
    public const string ColumnTitleMarriagePlace = "MarriagePlace";
    public const string ColumnTitleMarriagePlaceID = "MarriagePlaceID";
    public const string ColumnTitleMarriageFactID = "MarriageFactID";
    public const string ColumnTitlePreferredRelID = "PreferredRelID";
    public const string ColumnTitlePreferredMediaFileID = "PreferredMediaFileID";
    public const string ColumnTitleMediaLinkedCounts = "MediaLinkedCounts";
    public const string ColumnTitleLinkedCounts = "LinkedCounts";
    public const string ColumnTitleSequence = "Sequence";
    public const string UID = "UID";
    public const string ColumnTitlePreferredMediaFileCrop = "PreferredMediaFileCrop";

    /// <summary>
    /// Supplies DbDataManager and, through its FenriLin member, every other manager this class
    /// delegates to; it is never null-checked, so the constructor must receive a usable manager.
    /// </summary>
    private IDbPersonManager _manager;

    /// <summary>
    /// The base class takes the data object holding this row's fields; the manager is kept for
    /// every later lookup.
    /// </summary>
    public FenriLinPerson(IDataObject dataObj, IDbPersonManager manager)
      : base(dataObj)
    {
      _manager = manager;
    }

    /// <summary>
    /// Exposes the person manager as the general data manager, which HasPlaces uses to reach the
    /// fact manager.
    /// </summary>
    public override IDbDataManager DbDataManager
    {
      get { return _manager; }
    }

    /// <summary>
    /// Returns the shared static MetaData instance, so every person record describes its schema
    /// with the same object.
    /// </summary>
    protected override IDbRecordMetaData GetMetaData()
    {
      return MetaData;
    }

    /// <summary>
    /// Reading goes through the interface only; the public Guid below has just a setter.
    /// GuidUnboxing converts whatever object the field holds into a Guid.
    /// </summary>
    Guid IDbPerson.Guid
    {
      get { return GuidUnboxing.Convert(DataObject.Fields[ColumnTitleGUID]); }
    }

    public Guid Guid
    {
      set { DataObject.Fields[ColumnTitleGUID] = value; }
    }

    bool IDbPerson.Private
    {
      // The getter casts the raw field straight to bool, so the field must hold a boolean value
      // when read.
      get { return (bool)(DataObject.Fields[ColumnTitlePrivate]); }
      set { DataObject.Fields[ColumnTitlePrivate] = value; }
    }

    /// <summary>
    /// Copies the input into a new list and keeps only name and sex facts, the two types still
    /// shown for a hidden living person; the input list itself is left unchanged.
    /// </summary>
    private IList<IDbFact> FilterPrivateData(IList<IDbFact> data)
    {
      var facts = new List<IDbFact>(data);
      return facts.FindAll(dbFact => dbFact.FactTypeId == FactTypeIdValues.NameFT || dbFact.FactTypeId == FactTypeIdValues.SexFT);
    }

    IList<IDbFact> IDbPerson.Facts
    {
      // Loads every fact of this person from the fact manager, then strips all but name and sex
      // facts when private data must be hidden.
      get 
      {         
        var retValue = _manager.FenriLin.DbFactManager.GetFacts(this);
        if (hidePrivateData)
        {
          retValue = FilterPrivateData(retValue);
        }

        return retValue;
      }
    }

    int IDbPerson.FactCount
    {
      // Counts in the fact manager rather than loading facts; the hidden case passes the same name
      // and sex type filter that FilterPrivateData applies, so the count agrees with the Facts
      // list.
      get
      {
        int factCount = 0;
        if (hidePrivateData)
        {
          factCount = _manager.FenriLin.DbFactManager.GetFactCount(this, new int[] { FactTypeIdValues.NameFT, FactTypeIdValues.SexFT });
        }
        else
        {
          factCount = _manager.FenriLin.DbFactManager.GetFactCount(this);
        }
        return factCount;
      }
    }

    IList<IDbFact> IDbPerson.PreferredFacts
    {
      // Same privacy filtering as Facts, applied to the manager's preferred facts.
      get
      {         
        var facts = _manager.FenriLin.DbFactManager.GetPreferredFacts(this);
        if (hidePrivateData)
        {
          facts = FilterPrivateData(facts);
        }
        return facts;
      }
    }

    IList<IDbRelationship> IDbPerson.Relationships
    {
      get { return _manager.FenriLin.DbRelationshipManager.GetRelationships(this); }
    }

    IList<IDbTask> IDbPerson.Tasks
    {
      get { return _manager.FenriLin.DbTaskManager.GetTasks(this); }
    }

    IList<IDbNote> IDbPerson.Notes
    {
      get { return _manager.FenriLin.DbNoteManager.GetNotes(this); }
    }

    IDbRelationship IDbPerson.PreferredRelationship
    {
      get
      {
        // A missing PreferredRelID column becomes 0 before the manager lookup, so the result for
        // no preferred relationship depends on how the manager treats id 0.
        return _manager.FenriLin.DbRelationshipManager.Get(GetNInt32Data(ColumnTitlePreferredRelID) ?? 0);
      }

      set
      {
        // Stores the relationship id, or null when cleared, then refreshes the cached marriage
        // columns from that relationship's preferred marriage fact. SetPreferredMarriageFact ends
        // with Save, so the new PreferredRelID is written in that same save.
        DataObject.Fields[ColumnTitlePreferredRelID] = (value == null ? (int?)null : value.ID);
        if (value != null)
        {
          var fact = value.GetFactPreferred(FactTypeIdValues.Marriage);
          SetPreferredMarriageFact(fact);
        }
        else
        {
          SetPreferredMarriageFact(null);
        }
      }
    }

    int IDbPerson.PreferredRelationshipId
    {
      get { return GetNInt32Data(ColumnTitlePreferredRelID) ?? 0; }
      set
      {
        // Zero means no preferred relationship and is stored as null. A non-zero id is looked up
        // and its preferred marriage fact is copied into the marriage columns; the lookup result
        // is used without a null check, so the id must name an existing relationship.
        DataObject.Fields[ColumnTitlePreferredRelID] = (value == 0 ? (int?)null : value);
        if (value != 0)
        {
          IDbRelationship relationship = _manager.FenriLin.DbRelationshipManager.Get(value);
          var fact = relationship.GetFactPreferred(FactTypeIdValues.Marriage);
          SetPreferredMarriageFact(fact);
        }
        else
        {
          SetPreferredMarriageFact(null);
        }
      }
    }

    IDbChildRelationship IDbPerson.PreferredChildRelationship
    {
      get
      {
        // The preferred child relationship is not cached in this row; both get and set go to the
        // child relationship manager.
        return _manager.FenriLin.DbChildRelationshipManager.GetPreferredChildRelationship(this);
      }

      set
      {
        _manager.FenriLin.DbChildRelationshipManager.SetPreferredChildRelationship(this, value);
      }
    }

    int IDbPerson.PreferredChildRelationshipId
    {
      get
      {
        IDbChildRelationship preferredReleationship = _manager.FenriLin.DbChildRelationshipManager.GetPreferredChildRelationship(this);
        return preferredReleationship == null ? 0 : preferredReleationship.ID;
      }

      set
      {
        int preferredChildId = value;
        // Resolves the id to a relationship object first, because the manager's setter takes the
        // object rather than the id.
        IDbChildRelationship preferredChild = _manager.FenriLin.DbChildRelationshipManager.Get(preferredChildId);
        _manager.FenriLin.DbChildRelationshipManager.SetPreferredChildRelationship(this, preferredChild);
      }
    }

    void IDbPerson.SetPreferredRelationship(IDbRelationship relationship, IDbFact marriageFact)
    {
      // Unlike the PreferredRelationship setter, the caller chooses the marriage fact here, so the
      // cached marriage columns can come from any fact. A null relationship clears them whatever
      // marriageFact is.
      DataObject.Fields[ColumnTitlePreferredRelID] = (relationship == null ? (int?)null : relationship.ID);
      if (relationship != null)
      {
        SetPreferredMarriageFact(marriageFact);
      }
      else
      {
        SetPreferredMarriageFact(null);
      }
    }

    void SetPreferredNameFact(IDbFact fact)
    {
      // Title keeps the fact text as stored, while PersonName.Decode splits it into the given,
      // family, suffix, full and reversed forms. A null fact clears all seven columns. The method
      // ends with Save, so each call persists the row.
      if (fact != null)
      {
        var name = PersonName.Decode(fact.Text);
        DataObject.Fields[ColumnTitleTitle] = fact.Text;
        DataObject.Fields[ColumnTitleGivenName] = name.GivenName;
        DataObject.Fields[ColumnTitleFamilyName] = name.FamilyName;
        DataObject.Fields[ColumnTitleNameSuffix] = name.NameSuffix;
        DataObject.Fields[ColumnTitleFullName] = name.FullName;
        DataObject.Fields[ColumnTitleFullNameReversed] = name.FullNameReversed;
        DataObject.Fields[ColumnTitleNameFactID] = fact.ID;
      }
      else
      {
        DataObject.Fields[ColumnTitleTitle] = null;
        DataObject.Fields[ColumnTitleGivenName] = null;
        DataObject.Fields[ColumnTitleFamilyName] = null;
        DataObject.Fields[ColumnTitleNameSuffix] = null;
        DataObject.Fields[ColumnTitleFullName] = null;
        DataObject.Fields[ColumnTitleFullNameReversed] = null;
        DataObject.Fields[ColumnTitleNameFactID] = null;
      }
      Save();
    }

    void SetPreferredBirthFact(IDbFact fact)
    {
      if (fact != null)
      {
        // DateValidator.Validate yields a sort date plus a range when the fact date is a range.
        // Sort1 and Modifier1 come from the sort date, and Sort2 and Modifier2 from the range end,
        // left null for a single date. A fact without a date is validated as the default Date. The
        // place name and id are copied beside the fact id, and Save persists the row.
        Tuple<Date, DateRange> validatedDates = DateValidator.Validate(fact.Date != null ? fact.Date.DecodeDate() : default(Date));
        Date sortDate = validatedDates.Item1;
        DateRange fromToSortDate = validatedDates.Item2;

        DataObject.Fields[ColumnTitleBirthDate] = fact.Date;
        DataObject.Fields[ColumnTitleBirthDateSort1] = sortDate.SortDate;
        DataObject.Fields[ColumnTitleBirthDateModifier1] = sortDate.SortModifier;
        DataObject.Fields[ColumnTitleBirthDateSort2] = fromToSortDate == null ? (int?)null : fromToSortDate.End.SortDate;
        DataObject.Fields[ColumnTitleBirthDateModifier2] = fromToSortDate == null ? (Modifier?)null : fromToSortDate.End.SortModifier;
        DataObject.Fields[ColumnTitleBirthDateYear] = sortDate.Year;
        var place = fact.Place;
        if (place != null)
        {
          DataObject.Fields[ColumnTitleBirthPlace] = place.Name;
          DataObject.Fields[ColumnTitleBirthPlaceID] = place.ID;
        }
        else
        {
          DataObject.Fields[ColumnTitleBirthPlace] = null;
          DataObject.Fields[ColumnTitleBirthPlaceID] = null;
        }
        DataObject.Fields[ColumnTitleBirthFactID] = fact.ID;
      }
      else
      {
        DataObject.Fields[ColumnTitleBirthDate] = null;
        // The raw date and Sort2 columns are nulled, but Sort1, Modifier1 and Year take whatever
        // the validator returns for a missing date, so the sort columns are filled even without a
        // birth fact.
        var invalidDate = DateValidator.Validate(null).Item1;
        DataObject.Fields[ColumnTitleBirthDateSort1] = invalidDate.SortDate;
        DataObject.Fields[ColumnTitleBirthDateModifier1] = invalidDate.SortModifier;
        DataObject.Fields[ColumnTitleBirthDateSort2] = null;
        DataObject.Fields[ColumnTitleBirthDateModifier2] = null;
        DataObject.Fields[ColumnTitleBirthDateYear] = invalidDate.Year;
        DataObject.Fields[ColumnTitleBirthPlace] = null;
        DataObject.Fields[ColumnTitleBirthPlaceID] = null;
        DataObject.Fields[ColumnTitleBirthFactID] = null;
      }
      Save();
    }

    /// <summary>
    /// Same steps as SetPreferredBirthFact, writing the death columns instead.
    /// </summary>
    void SetPreferredDeathFact(IDbFact fact)
    {
      if (fact != null)
      {
        Tuple<Date, DateRange> validatedDates = DateValidator.Validate(fact.Date != null ? fact.Date.DecodeDate() : default(Date));
        Date sortDate = validatedDates.Item1;
        DateRange fromToSortDate = validatedDates.Item2;

        DataObject.Fields[ColumnTitleDeathDate] = fact.Date;
        DataObject.Fields[ColumnTitleDeathDateSort1] = sortDate.SortDate;
        DataObject.Fields[ColumnTitleDeathDateModifier1] = sortDate.SortModifier;
        DataObject.Fields[ColumnTitleDeathDateSort2] = fromToSortDate == null ? (int?)null : fromToSortDate.End.SortDate;
        DataObject.Fields[ColumnTitleDeathDateModifier2] = fromToSortDate == null ? (Modifier?)null : fromToSortDate.End.SortModifier;
        DataObject.Fields[ColumnTitleDeathDateYear] = sortDate.Year;
        var place = fact.Place;
        if (place != null)
        {
          DataObject.Fields[ColumnTitleDeathPlace] = place.Name;
          DataObject.Fields[ColumnTitleDeathPlaceID] = place.ID;
        }
        else
        {
          DataObject.Fields[ColumnTitleDeathPlace] = null;
          DataObject.Fields[ColumnTitleDeathPlaceID] = null;
        }
        DataObject.Fields[ColumnTitleDeathFactID] = fact.ID;
      }
      else
      {
        DataObject.Fields[ColumnTitleDeathDate] = null;
        var invalidDate = DateValidator.Validate(null).Item1;
        DataObject.Fields[ColumnTitleDeathDateSort1] = invalidDate.SortDate;
        DataObject.Fields[ColumnTitleDeathDateModifier1] = invalidDate.SortModifier;
        DataObject.Fields[ColumnTitleDeathDateSort2] = null;
        DataObject.Fields[ColumnTitleDeathDateModifier2] = null;
        DataObject.Fields[ColumnTitleDeathDateYear] = invalidDate.Year;
        DataObject.Fields[ColumnTitleDeathPlace] = null;
        DataObject.Fields[ColumnTitleDeathPlaceID] = null;
        DataObject.Fields[ColumnTitleDeathFactID] = null;
      }
      Save();
    }

    /// <summary>
    /// Same steps as SetPreferredBirthFact, writing the marriage columns; also called from the
    /// preferred relationship setters, which supply the relationship's preferred marriage fact.
    /// </summary>
    void SetPreferredMarriageFact(IDbFact fact)
    {
      if (fact != null)
      {
        Tuple<Date, DateRange> validatedDates = DateValidator.Validate(fact.Date != null ? fact.Date.DecodeDate() : default(Date));
        Date sortDate = validatedDates.Item1;
        DateRange fromToSortDate = validatedDates.Item2;

        DataObject.Fields[ColumnTitleMarriageDate] = fact.Date;
        DataObject.Fields[ColumnTitleMarriageDateSort1] = sortDate.SortDate;
        DataObject.Fields[ColumnTitleMarriageDateModifier1] = sortDate.SortModifier;
        DataObject.Fields[ColumnTitleMarriageDateSort2] = fromToSortDate == null ? (int?)null : fromToSortDate.End.SortDate;
        DataObject.Fields[ColumnTitleMarriageDateModifier2] = fromToSortDate == null ? (Modifier?)null : fromToSortDate.End.SortModifier;
        DataObject.Fields[ColumnTitleMarriageDateYear] = sortDate.Year;
        var place = fact.Place;
        if (place != null)
        {
          DataObject.Fields[ColumnTitleMarriagePlace] = place.Name;
          DataObject.Fields[ColumnTitleMarriagePlaceID] = place.ID;
        }
        else
        {
          DataObject.Fields[ColumnTitleMarriagePlace] = null;
          DataObject.Fields[ColumnTitleMarriagePlaceID] = null;
        }
        DataObject.Fields[ColumnTitleMarriageFactID] = fact.ID;
      }
      else
      {
        DataObject.Fields[ColumnTitleMarriageDate] = null;
        var invalidDate = DateValidator.Validate(null).Item1;
        DataObject.Fields[ColumnTitleMarriageDateSort1] = invalidDate.SortDate;
        DataObject.Fields[ColumnTitleMarriageDateModifier1] = invalidDate.SortModifier;
        DataObject.Fields[ColumnTitleMarriageDateSort2] = null;
        DataObject.Fields[ColumnTitleMarriageDateModifier2] = null;
        DataObject.Fields[ColumnTitleMarriageDateYear] = invalidDate.Year;
        DataObject.Fields[ColumnTitleMarriagePlace] = null;
        DataObject.Fields[ColumnTitleMarriagePlaceID] = null;
        DataObject.Fields[ColumnTitleMarriageFactID] = null;
      }
      Save();
    }

    void SetPreferredSexFact(IDbFact fact)
    {
      if (fact != null)
      {
        // Stores the fact text as the sex value. With no fact the column falls back to
        // Convert.ToString(2), the same default the Sex getter and the sex filter use when the
        // column is null.
        DataObject.Fields[ColumnTitleSex] = fact.Text;
        DataObject.Fields[ColumnTitleSexFactID] = fact.ID;
      }
      else
      {
        DataObject.Fields[ColumnTitleSex] = Convert.ToString(2);
        DataObject.Fields[ColumnTitleSexFactID] = null;
      }
      Save();
    }

    bool IDbPerson.SetFactPreferred(IDbFact fact)
    {
      // Refreshes the cached columns only for the five cached fact types, then always tells the
      // fact manager to mark the fact preferred, so other types only change the manager's state.
      // fact must not be null because its FactTypeId is read first.
      switch (fact.FactTypeId)
      {
        case FactTypeIdValues.NameFT:
          SetPreferredNameFact(fact);
          break;
        case FactTypeIdValues.SexFT:
          SetPreferredSexFact(fact);
          break;
        case FactTypeIdValues.Birth:
          SetPreferredBirthFact(fact);
          break;
        case FactTypeIdValues.Death:
          SetPreferredDeathFact(fact);
          break;
        case FactTypeIdValues.Marriage:
          SetPreferredMarriageFact(fact);
          break;
      }

      _manager.FenriLin.DbFactManager.SetFactPreferred(fact);

      return true;
    }

    bool IDbPerson.ClearFactPreferred(int factTypeId)
    {
      // Clears only the cached columns, each through a setter that saves; unlike SetFactPreferred
      // it does not call the fact manager. Any other fact type id does nothing and still returns
      // true.
      switch (factTypeId)
      {
        case FactTypeIdValues.NameFT:
          SetPreferredNameFact(null);
          break;
        case FactTypeIdValues.SexFT:
          SetPreferredSexFact(null);
          break;
        case FactTypeIdValues.Birth:
          SetPreferredBirthFact(null);
          break;
        case FactTypeIdValues.Death:
          SetPreferredDeathFact(null);
          break;
        case FactTypeIdValues.Marriage:
          SetPreferredMarriageFact(null);
          break;
      }

      return true;
    }

    IDbFact IDbPerson.GetFactPreferred(int factTypeId)
    {
      // when private data, return only personal facts
      if (hidePrivateData && factTypeId != FactTypeIdValues.NameFT && factTypeId != FactTypeIdValues.SexFT)
      {
        return null;
      }

      // For the five cached types a stored fact id gives a direct lookup. Otherwise, including
      // when the column is null, the fact manager searches for the preferred fact of that type.
      if (factTypeId == FactTypeIdValues.Marriage && DataObject.Fields[ColumnTitleMarriageFactID] != null)
      {
        return _manager.FenriLin.DbFactManager.Get(GetInt32Data(ColumnTitleMarriageFactID));
      }
      else if (factTypeId == FactTypeIdValues.NameFT && DataObject.Fields[ColumnTitleNameFactID] != null)
      {
        return _manager.FenriLin.DbFactManager.Get(GetInt32Data(ColumnTitleNameFactID));
      }
      else if (factTypeId == FactTypeIdValues.SexFT && DataObject.Fields[ColumnTitleSexFactID] != null)
      {
        return _manager.FenriLin.DbFactManager.Get(GetInt32Data(ColumnTitleSexFactID));
      }
      else if (factTypeId == FactTypeIdValues.Birth && DataObject.Fields[ColumnTitleBirthFactID] != null)
      {
        return _manager.FenriLin.DbFactManager.Get(GetInt32Data(ColumnTitleBirthFactID));
      }
      else if (factTypeId == FactTypeIdValues.Death && DataObject.Fields[ColumnTitleDeathFactID] != null)
      {
        return _manager.FenriLin.DbFactManager.Get(GetInt32Data(ColumnTitleDeathFactID));
      }
      return _manager.FenriLin.DbFactManager.GetFactPreferred(this, factTypeId);
    }

    IList<IDbFact> IDbPerson.GetFacts(int factTypeId)
    {
      // when private data, return only personal fact types
      if (hidePrivateData && factTypeId != FactTypeIdValues.NameFT && factTypeId != FactTypeIdValues.SexFT)
      {
        // Hidden types get a new empty list rather than null, so callers can iterate the result
        // either way.
        return new List<IDbFact>();
      }

      return _manager.FenriLin.DbFactManager.GetFacts(this, new int[] { factTypeId });
    }

    IDbFact IDbPerson.CreateFactPreferred(int id, int factTypeId, bool firstFactOfType)
    {
      return _manager.FenriLin.DbFactManager.CreateFactPreferred(this, factTypeId, false);
    }

    IDbFact IDbPerson.CreateFact(int id, int factTypeId)
    {
      return _manager.FenriLin.DbFactManager.CreateFact(this, id, factTypeId);
    }

    bool IDbPerson.AddFact(IDbFact fact)
    {
      return _manager.FenriLin.DbFactManager.AddFact(this, fact);
    }

    IDbMediaFile IDbPerson.CreateMediaFile()
    {
      return _manager.FenriLin.DbMediaFileManager.CreateMediaFile(this, -1);
    }

    bool IDbPerson.AddMediaFile(IDbMediaFile mediaFile, int order)
    {
      return _manager.FenriLin.DbMediaLinkManager.AddMediaFile(this, mediaFile, order);
    }

    void IDbPerson.Remove(IDbMediaFile mediaFile)
    {
      _manager.FenriLin.DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
    }

    IList<long> IDbPerson.MediaFilesIds(bool includePrivate)
    {
      return _manager.FenriLin.DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
    }

    IList<IDbMediaFile> IDbPerson.MediaFiles
    {
      get
      {
        return _manager.FenriLin.DbMediaFileManager.GetMediaFiles(this);
      }
    }

    IDbMediaFile IDbPerson.PreferredMediaFile
    {
      get
      {
        // Looks up the file only when an id is stored; otherwise returns null without calling the
        // manager.
        return DataObject.Fields[ColumnTitlePreferredMediaFileID] != null ? _manager.FenriLin.DbMediaFileManager.Get(GetInt32Data(ColumnTitlePreferredMediaFileID)) : null;
      }
      set
      {
        // Stores only the id and does not call Save, unlike the preferred fact setters, so the
        // change is written by a later save of the row.
        DataObject.Fields[ColumnTitlePreferredMediaFileID] = (value == null ? (int?)null : value.ID);
      }
    }

    int IDbPerson.PreferredMediaFileId
    {
      // Zero and null are interchangeable here: 0 is stored as null, and a null column reads back
      // as 0.
      get { return GetNInt32Data(ColumnTitlePreferredMediaFileID) ?? 0; }
      set { DataObject.Fields[ColumnTitlePreferredMediaFileID] = (value == 0 ? (int?)null : value); }
    }

    private ICropShape GetCropShapeData(string key)
    {
      // Null or empty column text reads as no crop. Otherwise the JSON is deserialized with
      // CropRectDbJsonConverter, which must match the converter SetCropShapeData writes with.
      var serializedCrop = (string)DataObject.Fields[key];
      if(string.IsNullOrEmpty(serializedCrop))
      {
        return null;
      }
      return JsonConvert.DeserializeObject<ICropShape>(serializedCrop, new CropRectDbJsonConverter());
    }

    private void SetCropShapeData(string key, ICropShape cropShape)
    {
      // A null crop clears the column; anything else is serialized with the same converter
      // GetCropShapeData reads with.
      DataObject.Fields[key] = (cropShape == null ? null : JsonConvert.SerializeObject(cropShape, new CropRectDbJsonConverter()));
    }

    /// <summary>
    /// Gets or sets preferred media file crop data (stored as serialized json)
    /// </summary>
    public ICropShape PreferredMediaFileCrop
    {
      get
      {
        return GetCropShapeData(ColumnTitlePreferredMediaFileCrop);
      }
      set
      {
        SetCropShapeData(ColumnTitlePreferredMediaFileCrop, value);
      }
    }

    IDbMediaLink IDbPerson.GetMediaLink(int mediaId)
    {
      return _manager.FenriLin.DbMediaLinkManager.GetMediaLink(mediaId, this);
    }

    IDbTask IDbPerson.CreateTask(TaskData data)
    {
      // Creates the task from the text first, then copies the remaining TaskData fields onto it in
      // a second manager call.
      var task = _manager.FenriLin.DbTaskManager.CreateTask(data.Text, this);
      _manager.FenriLin.DbTaskManager.InitializeDbTaskWithTaskData(task, data);
      return task;
    }

    IDbNote IDbPerson.CreateNote()
    {
      return _manager.FenriLin.DbNoteManager.CreateNote(this);
    }

    public void RemoveFact(IDbFact fact)
    {
      // Deletes the fact through the fact manager, unlike IDbPerson.Remove(IDbFact), which only
      // detaches it.
      _manager.FenriLin.DbFactManager.RemoveObject(fact);
    }

    bool IDbPerson.Remove(IDbFact fact)
    {
      // If the fact is cached as a preferred one, its columns are cleared; name, sex, birth, death
      // and marriage are tested in that order and only the first match is cleared. A null column
      // compares as 0. The fact's source count is then subtracted from this person's, and that
      // setter saves the row.
      if (fact.ID == (GetNInt32Data(ColumnTitleNameFactID) ?? 0))
      {
        ((IDbPerson)this).ClearFactPreferred(FactTypeIdValues.NameFT);
      }
      else if (fact.ID == (GetNInt32Data(ColumnTitleSexFactID) ?? 0))
      {
        ((IDbPerson)this).ClearFactPreferred(FactTypeIdValues.SexFT);
      }
      else if (fact.ID == (GetNInt32Data(ColumnTitleBirthFactID) ?? 0))
      {
        ((IDbPerson)this).ClearFactPreferred(FactTypeIdValues.Birth);
      }
      else if (fact.ID == (GetNInt32Data(ColumnTitleDeathFactID) ?? 0))
      {
        ((IDbPerson)this).ClearFactPreferred(FactTypeIdValues.Death);
      }
      else if (fact.ID == (GetNInt32Data(ColumnTitleMarriageFactID) ?? 0))
      {
        ((IDbPerson)this).ClearFactPreferred(FactTypeIdValues.Marriage);
      }

      ((IDbSourceCounter)this).SourceCount = ((IDbSourceCounter)this).SourceCount - ((IDbSourceCounter)fact).SourceCount;
      // Zeroing the link and table ids detaches the fact from this person while keeping its row;
      // it is also unmarked as preferred and saved.
      fact.LinkId = 0;
      fact.TableId = 0;
      fact.IsPreferred = false;
      fact.Save();

      return true;
    }

    bool IDbPerson.Remove(IDbRelationship relationship)
    {
      return _manager.FenriLin.DbRelationshipManager.RemoveObject(relationship);
    }

    bool IDbPerson.Remove(IDbTask task)
    {
      return _manager.FenriLin.DbTaskManager.RemoveObject(task);
    }

    bool IDbPerson.Remove(IDbNote note)
    {
      return _manager.FenriLin.DbNoteManager.RemoveObject(note);
    }

    IList<IDbChildRelationship> IDbPerson.ChildRelationships
    {
      get
      {
        return _manager.FenriLin.DbChildRelationshipManager.GetChildRelationships(this);
      }
    }

    IDbChildRelationship IDbPerson.CreateChildRelationship(IDbRelationship relationship)
    {
      return _manager.FenriLin.DbChildRelationshipManager.CreateChildRelationship(this, relationship);
    }

    bool IDbPerson.Remove(IDbChildRelationship child)
    {
      return _manager.FenriLin.DbChildRelationshipManager.RemoveObject(child);
    }

    IList<IDbSourceLink> IDbPerson.AssociatedSourceLinks
    {
      get
      {
        return _manager.FenriLin.DbCitationLinkManager.GetAssociatedSourceLinks(this);
      }
    }

    bool IDbPerson.FilterMatchVital(PersonFilterParameters parameters)
    {
      // Picks one cached value by fact type and filter part, then tests it. Birth, death and
      // marriage supply either the date value from the obsolete Date1 getters or the place text,
      // with a null place read as empty. Sex and name supply text whatever FilterPart is. A
      // combination that picks nothing leaves the date at 0 or the text null.
      bool foundMatch = false;
      string textToMatch = null;
      int dateValueToMatch = 0;
      switch (parameters.FactType)
      {
        case FactTypeIdValues.Birth:
          {
            if (parameters.FilterPart == FilterPart.DateOrValue)
            {
              dateValueToMatch = BirthDate1;
            }
            else if (parameters.FilterPart == FilterPart.Place)
            {
              textToMatch = ((string)DataObject.Fields[ColumnTitleBirthPlace]) ?? string.Empty;
            }
          }
          break;

        case FactTypeIdValues.Death:
          {
            if (parameters.FilterPart == FilterPart.DateOrValue)
            {
              dateValueToMatch = DeathDate1;
            }
            else if (parameters.FilterPart == FilterPart.Place)
            {
              textToMatch = ((string)DataObject.Fields[ColumnTitleDeathPlace]) ?? string.Empty;
            }
          }
          break;

        case FactTypeIdValues.Marriage:
          {
            if (parameters.FilterPart == FilterPart.DateOrValue)
            {
              dateValueToMatch = MarriageDate1;
            }
            else if (parameters.FilterPart == FilterPart.Place)
            {
              textToMatch = ((string)DataObject.Fields[ColumnTitleMarriagePlace]) ?? string.Empty;
            }
          }
          break;

        case FactTypeIdValues.SexFT:
          textToMatch = (DataObject.Fields[ColumnTitleSex] == null ? null : ((string)DataObject.Fields[ColumnTitleSex])) ?? Convert.ToString(2);
          break;

        case FactTypeIdValues.NameFT:
          textToMatch = PersonName.EncodeOrEmpty(((string)DataObject.Fields[ColumnTitleGivenName]), ((string)DataObject.Fields[ColumnTitleFamilyName]), (string)DataObject.Fields[ColumnTitleNameSuffix]);
          break;
      }

      // Date comparisons treat 0 as no date. GreaterThan excludes 0 explicitly, so with
      // MatchDateOrValue 5 and no date it is false even though 5 > 0. Missing and NotMissing test
      // only for 0, and a criterion not listed leaves foundMatch false.
      if (parameters.FilterPart == FilterPart.DateOrValue)
      {
        if (parameters.FilterExpression == FilterCriteria.Equals)
        {
          foundMatch = parameters.MatchDateOrValue == dateValueToMatch;
        }
        else if (parameters.FilterExpression == FilterCriteria.GreaterThan)
        {
          foundMatch = (parameters.MatchDateOrValue > dateValueToMatch) && (dateValueToMatch != 0);
        }
        else if (parameters.FilterExpression == FilterCriteria.LessThan)
        {
          foundMatch = parameters.MatchDateOrValue < dateValueToMatch;
        }
        else if (parameters.FilterExpression == FilterCriteria.NotEqualTo)
        {
          foundMatch = !(parameters.MatchDateOrValue == dateValueToMatch);
        }
        else if (parameters.FilterExpression == FilterCriteria.Missing)
        {
          foundMatch = dateValueToMatch == 0;
        }
        else if (parameters.FilterExpression == FilterCriteria.NotMissing)
        {
          foundMatch = dateValueToMatch != 0;
        }
      }
      else
      {
        // Null text means the filter part picked nothing for this fact type and is never a match.
        // CompareText tests for presence, so NotEqualTo and DoesNotContain take its negation;
        // Missing and NotMissing are decided inside CompareText and are not inverted.
        if (textToMatch != null)
        {
          foundMatch = CompareText(parameters, textToMatch);
          if (parameters.FilterExpression == FilterCriteria.NotEqualTo ||
              parameters.FilterExpression == FilterCriteria.DoesNotContain)
          {
            foundMatch = !foundMatch;
          }
        }
      }
      return foundMatch;
    }

    bool IDbPerson.FilterMatch(PersonFilterParameters parameters)
    {
      // General filtering goes through the store's PersonFilterMatch; only FilterMatchVital reads
      // this row's cached columns directly.
      return _manager.FenriLin.PersonFilterMatch(this, parameters);
    }

    private bool CompareText(PersonFilterParameters parameters, string text)
    {
      // Missing and NotMissing check only emptiness. Otherwise the match string is split into
      // words: commas become spaces, repeated spaces collapse, and each word is searched for in
      // text, ignoring case under the current culture. For "Smith, John" the words are Smith and
      // John. AnyMatch returns true at the first word found, and any other FilterMatch needs every
      // word.
      if (parameters.FilterExpression == FilterCriteria.Missing)
      {
        return string.IsNullOrEmpty(text);
      }
      else if (parameters.FilterExpression == FilterCriteria.NotMissing)
      {
        return !string.IsNullOrEmpty(text);
      }
      else if (text == null || parameters.MatchString == null ||
          (text.Equals("") && parameters.MatchString.Length > 0))
      {
        // Empty text cannot contain a non-empty match string, and a null on either side also
        // fails.
        return false;
      }
      else if (text.Equals("") && parameters.MatchString.Equals(""))
      {
        return true;
      }
      else
      {
        string matchString = parameters.MatchString;
        matchString = matchString.Replace(",", " ");
        while (matchString.IndexOf("  ") > -1)
        {
          matchString = matchString.Replace("  ", " ");
        }

        // An empty word, from a leading or trailing space, is found at index 0 by IndexOf and so
        // counts as a match.
        string[] matchStrings = matchString.Split(new char[] { ' ' });
        int totalMatches = 0;
        foreach (string item in matchStrings)
        {
          if (text.IndexOf(item, StringComparison.CurrentCultureIgnoreCase) > -1)
          {
            totalMatches++;
          }

          if (parameters.FilterMatch == FilterMatch.AnyMatch && totalMatches > 0)
          {
            return true;
          }
        }

        return totalMatches == matchStrings.Length;
      }
    }

    string IDbPerson.Name
    {
      // Built from the three separate name columns rather than Title, so it reflects later writes
      // through the GivenName, FamilyName and NameSuffix setters.
      get { return PersonName.EncodeOrEmpty(((string)DataObject.Fields[ColumnTitleGivenName]), ((string)DataObject.Fields[ColumnTitleFamilyName]), (string)DataObject.Fields[ColumnTitleNameSuffix]); }
    }

    int IDbPerson.NameFactId
    {
      get { return GetNInt32Data(ColumnTitleNameFactID) ?? 0; }
    }

    string IDbPerson.Sex
    {
      // A null column reads as Convert.ToString(2), the same default SetPreferredSexFact writes
      // when cleared.
      get { return (DataObject.Fields[ColumnTitleSex] == null ? null : ((string)DataObject.Fields[ColumnTitleSex])) ?? Convert.ToString(2); }
    }

    int IDbPerson.SexFactId
    {
      get { return GetNInt32Data(ColumnTitleSexFactID) ?? 0; }
    }

    string IDbPerson.BirthDate
    {
      // A hidden birth date reads as null, while the place getter below returns empty and the id
      // getters return 0.
      get { return hidePrivateData ? null : (string)DataObject.Fields[ColumnTitleBirthDate]; }
    }

    int? IDbPerson.BirthDateYear
    {
      get { return hidePrivateData ? (int?)null : IntegralUnboxing.ToNInt32(DataObject.Fields[ColumnTitleBirthDateYear]); }
    }

    [Obsolete]
    internal int BirthDate1
    {
      // Decodes the first date value straight from the stored date string with no privacy check.
      // IsLiving and FilterMatchVital rely on this, since the interface getters consult
      // hidePrivateData, which itself calls IsLiving.
      get { return ((string)DataObject.Fields[ColumnTitleBirthDate]).GetDate1(); }
    }

    [Obsolete]
    internal int BirthDate2
    {
      get { return ((string)DataObject.Fields[ColumnTitleBirthDate]).GetDate2(); }
    }

    string IDbPerson.BirthPlace
    {
      get { return hidePrivateData ? String.Empty : ((string)DataObject.Fields[ColumnTitleBirthPlace] ?? string.Empty); }
    }

    int IDbPerson.BirthPlaceID 
    {
      get { return hidePrivateData ? 0 : (GetNInt32Data(ColumnTitleBirthPlaceID) ?? 0); }
    }

    int IDbPerson.BirthFactId
    {
      get { return hidePrivateData ? 0 : (GetNInt32Data(ColumnTitleBirthFactID) ?? 0); }
    }

    string IDbPerson.DeathDate
    {
      get { return hidePrivateData ? null : (string)DataObject.Fields[ColumnTitleDeathDate]; }
    }

    [Obsolete]
    internal int DeathDate1
    {
      get { return ((string)DataObject.Fields[ColumnTitleDeathDate]).GetDate1(); }
    }

    [Obsolete]
    internal int DeathDate2
    {
      get { return ((string)DataObject.Fields[ColumnTitleDeathDate]).GetDate2(); }
    }

    string IDbPerson.DeathPlace
    {
      get { return hidePrivateData ? String.Empty : ((string)DataObject.Fields[ColumnTitleDeathPlace] ?? string.Empty); }
    }

    int IDbPerson.DeathPlaceID
    {
      get { return hidePrivateData ? 0 : (GetNInt32Data(ColumnTitleDeathPlaceID) ?? 0); }
    }

    int IDbPerson.DeathFactId
    {
      get { return hidePrivateData ? 0 : (GetNInt32Data(ColumnTitleDeathFactID) ?? 0); }
    }

    string IDbPerson.MarriageDate
    {
      // Marriage getters use hidePrivateRelationshipData, which evaluates the same condition as
      // hidePrivateData through isPersonPrivate.
      get { return hidePrivateRelationshipData ? null : (string)DataObject.Fields[ColumnTitleMarriageDate]; }
    }

    [Obsolete]
    internal int MarriageDate1
    {
      get { return ((string)DataObject.Fields[ColumnTitleMarriageDate]).GetDate1(); }
    }

    [Obsolete]
    internal int MarriageDate2
    {
      get { return ((string)DataObject.Fields[ColumnTitleMarriageDate]).GetDate2(); }
    }

    string IDbPerson.MarriagePlace
    {
      get { return hidePrivateRelationshipData ? String.Empty : ((string)DataObject.Fields[ColumnTitleMarriagePlace] ?? string.Empty); }
    }

    int IDbPerson.MarriagePlaceID
    {
      get { return hidePrivateRelationshipData ? 0 : (GetNInt32Data(ColumnTitleMarriagePlaceID) ?? 0); }
    }

    int IDbPerson.MarriageFactId
    {
      get { return hidePrivateRelationshipData ? 0 : (GetNInt32Data(ColumnTitleMarriageFactID) ?? 0); }
    }

    string IDbPerson.FamilyName
    {
      // Each name setter writes only its own column; it does not save or update Title, the other
      // name forms or the name fact id.
      get { return (string)DataObject.Fields[ColumnTitleFamilyName]; }
      set { DataObject.Fields[ColumnTitleFamilyName] = value; }
    }

    string IDbPerson.GivenName
    {
      get { return (string)DataObject.Fields[ColumnTitleGivenName]; }
      set { DataObject.Fields[ColumnTitleGivenName] = value; }
    }

    string IDbPerson.NameSuffix
    {
      get { return (string)DataObject.Fields[ColumnTitleNameSuffix]; }
      set { DataObject.Fields[ColumnTitleNameSuffix] = value; }
    }

    string IDbPerson.FullName
    {
      get { return (string)DataObject.Fields[ColumnTitleFullName]; }
      set { DataObject.Fields[ColumnTitleFullName] = value; }
    }

    string IDbPerson.FullNameReversed
    {
      get { return (string)DataObject.Fields[ColumnTitleFullNameReversed]; }
      set { DataObject.Fields[ColumnTitleFullNameReversed] = value; }
    }

    string IDbPerson.Title
    {
      get { return (string)DataObject.Fields[ColumnTitleTitle]; }
      set { DataObject.Fields[ColumnTitleTitle] = value; }
    }

    private bool hidePrivateData
    {
      // Recomputed on every access: privatization is read from the store and IsLiving(true) runs
      // again, which may query facts and other persons, so each getter that checks it repeats that
      // work.
      get { return _manager.FenriLin.IsPrivitized && ((IDbPerson)this).IsLiving(true); }
    }

    private bool hidePrivateRelationshipData
    {
      get { return _manager.FenriLin.IsPrivitized && isPersonPrivate; }
    }

    private bool isPersonPrivate
    {
      get { return ((IDbPerson)this).IsLiving(true); }
    }

    /// <summary>
    /// Day-number thresholds shared by every instance, where 0 means not yet computed. The first
    /// IsLiving call fills them and nothing in this class updates them afterwards, so a
    /// long-running process keeps the values from that first call.
    /// </summary>
    private static int oneHundredYearsAgo = 0;
    private static int oneHundredTwentyYearsAgo = 0;
    bool IDbPerson.IsLiving(bool checkSpouse)
    {
      // Living requires no cached death date or death place, any birth date later than the
      // 120-year threshold, any marriage date later than the 100-year threshold, no death-related
      // fact, and some birth or death data. If that fails without death data or a death-related
      // fact, the preferred spouse and then the parents of the preferred child relationship are
      // checked with checkSpouse false. A person with no dates can therefore count as living
      // through such a relative.
      bool alive = true;
      bool isMarriageAndBirth = false;

      if(oneHundredYearsAgo == 0)
      {
        // The code pairs day number 2451545 with the 2000-01-01 reference date and shifts it by
        // whole days: threshold = 2451545 + days from the reference to now - days from the target
        // to now. With now 9000 days after the reference and 100 years back being 36524 days, this
        // gives 2451545 + 9000 - 36524 = 2424021.
        var sheffieldDay = 2451545;
        var currentTime = DateTime.UtcNow;
        var sheffieldTime = new DateTime(2000, 1, 1);
        var TheDate1 = DateTime.UtcNow;
        TheDate1 = TheDate1.AddYears(-100);
        var TheDate2 = TheDate1.AddYears(-20);
        var fromSheffieldToCurrentTime = new TimeSpan(currentTime.Ticks - sheffieldTime.Ticks);
        var fromD100YearsAgoToCurrentTime = new TimeSpan(currentTime.Ticks - TheDate1.Ticks);
        var fromD120YearsAgoToCurrentTime = new TimeSpan(currentTime.Ticks - TheDate2.Ticks);
        oneHundredYearsAgo = sheffieldDay + fromSheffieldToCurrentTime.Days - fromD100YearsAgoToCurrentTime.Days;
        oneHundredTwentyYearsAgo = sheffieldDay + fromSheffieldToCurrentTime.Days - fromD120YearsAgoToCurrentTime.Days;
      }
      // This is an assignment: alive becomes true only when neither death date value nor a death
      // place id is cached. isMarriageAndBirth copies it, so it stays true through the later birth
      // and marriage checks.
      if (alive = DeathDate1 == 0 && DeathDate2 == 0 && (GetNInt32Data(ColumnTitleDeathPlaceID) ?? 0) == 0)
      {
        isMarriageAndBirth = alive;
      }

      if (alive)
      {
        // Date values are shifted right by nine bits before being compared with the thresholds.
        // For a range both ends must be later, unless the second value is 0; a first value of 0
        // means no birth date and passes.
        alive = (BirthDate1 == 0 || ((BirthDate1 >> 9> oneHundredTwentyYearsAgo ) && (BirthDate2 >> 9 > oneHundredTwentyYearsAgo || BirthDate2 == 0)));
        if (alive)
        {
          alive = (MarriageDate1 == 0 || ((MarriageDate1 >> 9 > oneHundredYearsAgo) && (MarriageDate2 >> 9 > oneHundredYearsAgo || MarriageDate2 == 0)));
        }

        if (alive)
        {
          // A death-related fact marks the person not living and also clears isMarriageAndBirth,
          // which skips the relative checks below.
          isMarriageAndBirth = alive = !_manager.FenriLin.DbFactManager.HasDeathRelatedFact(this);
          if(alive)
          {
            // With nothing cached for either birth or death the person is not treated as living
            // here, but isMarriageAndBirth stays true so the relative checks still decide.
            alive = (!(DeathDate1 == 0 && DeathDate2 == 0 && (GetNInt32Data(ColumnTitleDeathPlaceID) ?? 0) == 0 && BirthDate1 == 0 && BirthDate2 == 0)) ;
          }
        }
      }

      //Check by spouse/child
      if (!alive && isMarriageAndBirth)
      {
        // The partner is whichever side of the preferred relationship is not this person. Checking
        // it with false stops the recursion from going on to that partner's own relatives.
        if ((GetNInt32Data(ColumnTitlePreferredRelID) ?? 0) > 0 && checkSpouse)
        {
          var pRelationship = _manager.FenriLin.DbRelationshipManager.Get((GetNInt32Data(ColumnTitlePreferredRelID) ?? 0));
          if (pRelationship != null)
          {
            int pairId = 0;
            if (this.ID.Equals(pRelationship.Person1ID))
            {
              pairId = pRelationship.Person2ID;
            }
            else
            {
              pairId = pRelationship.Person1ID;
            }

            if (pairId != 0)
            {
              alive = _manager.Get(pairId).IsLiving(false);
            }
          }
        }

        if (!alive && checkSpouse)
        {
          // Parents come from the relationship of the preferred child relationship. Person1 is
          // checked first, and Person2 only if Person1 is not judged living.
          IDbChildRelationship childRelation = _manager.FenriLin.DbChildRelationshipManager.GetPreferredChildRelationship(this);
          if (childRelation != null)
          {
            var pRelationship = _manager.FenriLin.DbRelationshipManager.Get(childRelation.RelationshipId);
            if (pRelationship != null)
            {
              var husbandId = pRelationship.Person1ID;
              var wifeId = pRelationship.Person2ID;

              if (husbandId != 0)
              {
                alive = _manager.Get(husbandId).IsLiving(false);
              }

              if (wifeId != 0 && !alive)
              {
                alive = _manager.Get(wifeId).IsLiving(false);
              }
            }
          }
        }
      }

      return alive;
    }

    bool IDbPerson.IsLivingWithEmail(Predicate<string> emailChecker)
    {
      // True only when the fact manager finds no birth, death or death-related fact and
      // HasRelatedEmailFacts accepts this person under emailChecker; the cached columns are not
      // read.
      return !_manager.FenriLin.DbFactManager.HasAnyBirthFact(this) && !_manager.FenriLin.DbFactManager.HasAnyDeathFact(this)
          && !_manager.FenriLin.DbFactManager.HasDeathRelatedFact(this) && _manager.FenriLin.DbFactManager.HasRelatedEmailFacts(this, emailChecker);
    }

    bool IDbPerson.IsAdult(bool checkSpouse)
    {
      // Reads the interface BirthDate, which is null for a hidden living person, so such a person
      // is never reported adult. A range counts if either bound gives an age of at least 14. A
      // single SDNDate must give 14. Any other decoded date type returns false.
      if(string.IsNullOrEmpty(((IDbPerson)this).BirthDate))
      {
        return false;
      }
      var birthDate = ((IDbPerson)this).BirthDate.DecodeDate();
      var birthDateRange = birthDate as DateRange;
      if(birthDateRange != null)
      {
        var birthAgeLimitByStart = new Age(birthDateRange.Begin);
        var birthAgeLimitByEnd = new Age(birthDateRange.End);
        return birthAgeLimitByStart.Years >= 14 || birthAgeLimitByEnd.Years >= 14;
      }
      var birtDateSDN = birthDate as SDNDate;
      if(birtDateSDN != null)
      {
        return new Age(birtDateSDN).Years >= 14;
      }
      return false;
    }

    IList<IDbWebLink> IDbPerson.WebLinks
    {
      get { return _manager.FenriLin.DbWebLinkManager.GetWebLinks(this); }
    }

    IDbWebLink IDbPerson.CreateWebLink()
    {
      return _manager.FenriLin.DbWebLinkManager.CreateWebLink(this);
    }

    bool IDbPerson.Remove(IDbWebLink webLink)
    {
      return _manager.FenriLin.DbWebLinkManager.RemoveObject(webLink);
    }

    bool IDbPerson.HasPlaces()
    {
      // Checks the person's own facts first, and each relationship's facts only when none has a
      // place, stopping at the first relationship that has one.
      bool anyPlace = DbDataManager.FenriLin.DbFactManager.HasFactsWithPlacesLinkedToObject(this);

      if (!anyPlace)
        foreach (IDbRelationship dbRelationship in ((IDbPerson)this).Relationships)
        {
          anyPlace = DbDataManager.FenriLin.DbFactManager.HasFactsWithPlacesLinkedToObject(dbRelationship);
          if (anyPlace)
            break;
        }

      return anyPlace;
    }

    public static bool IsLiving(IDate birthDate, bool returnedValueIfFail = true)
    {
      // A null age, from a null or unusable date, returns returnedValueIfFail, true by default;
      // otherwise any age below 120 counts as living.
      int? age = GetPersonAge(birthDate);
      if(age == null)
      {
        return returnedValueIfFail;
      }
      return (age < 120);    //Nobody today live at 120 years or more
    }

    public static int? GetPersonAge(IDate birthDate)
    {
      // Tries three ways in order. An SDNDate gives its Age in years. A Date with a Year is first
      // encoded into an SDNDate. Anything else is formatted with DateFormatInfo.Default and parsed
      // by DateTime.TryParse. That last path subtracts years only, so 1 Dec 1990 read in Jan 2024
      // gives 34. A date that fails all three returns null.
      if(birthDate == null)
      {
        return null;
      }

      int? age = null;
      if (birthDate is SDNDate)
      {
        var birthDateSdn = birthDate as SDNDate;
        age = new Age(birthDateSdn).Years;
        return age;
      }
      if(birthDate is Date)
      {
        var birthDateDate = birthDate as Date;
        if(birthDateDate.Year != null)
        {
          // The modifier goes both into Encode and into the SDNDate constructor, so a qualified
          // date keeps its modifier for the age calculation.
          var birthDateSdn = new SDNDate(SDNDate.Encode(birthDate.Year, birthDate.Month, birthDate.Day, birthDate.Modifier), birthDate.Modifier);
          age = new Age(birthDateSdn).Years;
          return age;
        }
      }
      //If is invalid SteppingDayNumber trying parse as datetime string
      DateTime dateTime;
      if(DateTime.TryParse(birthDate.ToString(DateFormatInfo.Default) ?? string.Empty, out dateTime))
      {
        age = (DateTime.Now.Year - dateTime.Year);
      }
      return age;
    }

    IList<IDbMediaCounter> IDbMediaCounter.UpLinkedMediaCounterObjects
    {
      get
      {
        // No objects sit above a person in the media count chain, so a new empty list is returned.
        return new List<IDbMediaCounter>();
      }
    }

    int IDbMediaCounter.MediaDirectlyLinkedCount
    {
      get
      {
        // MediaLinkedCounts packs two counts in one integer: the low 16 bits hold the direct count
        // and bits 16 to 30 the indirect count.
        return GetInt32Data(ColumnTitleMediaLinkedCounts) & 0xffff;
      }
      set
      {
        // Masks the new value and keeps the other half, so 70000 written as the direct count is
        // stored as 70000 & 0xffff = 4464.
        DataObject.Fields[ColumnTitleMediaLinkedCounts] = (GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x7fff0000) | (value & 0xffff);
      }
    }

    int IDbMediaCounter.MediaIndirectlyLinkedCount
    {
      get
      {
        // A stored 0x00030005 reads as indirect 3 and direct 5.
        return (GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x7fff0000) >> 16;
      }
      set
      {
        // The indirect value is cut to 15 bits before being shifted into place, keeping the top
        // bit clear.
        DataObject.Fields[ColumnTitleMediaLinkedCounts] = (GetInt32Data(ColumnTitleMediaLinkedCounts) & 0xffff) | ((value & 0x7fff) << 16);
      }
    }

    int IDbMediaCounter.MediaLinkedCount
    {
      get
      {
        // The sum of the two packed halves, which HasLinkedMedia tests against zero.
        return (this as IDbMediaCounter).MediaDirectlyLinkedCount
             + (this as IDbMediaCounter).MediaIndirectlyLinkedCount;
      }
    }

    bool IDbMediaCounter.HasLinkedMedia
    {
      get
      {
        return (this as IDbMediaCounter).MediaLinkedCount > 0;
      }
    }

    IList<IDbSourceCounter> IDbSourceCounter.UpLinkedSourceCounterObjects
    {
      get
      {
        return new List<IDbSourceCounter>();
      }
    }

    int IDbSourceCounter.SourceCount
    {
      get
      {
        // Uses only the low 16 bits of LinkedCounts, while the setter keeps bits 16 to 30 when
        // writing.
        return Convert.ToInt32(DataObject.Fields[ColumnTitleLinkedCounts]) & 0xffff;
      }
      set
      {
        DataObject.Fields[ColumnTitleLinkedCounts] = (GetInt32Data(ColumnTitleLinkedCounts) & 0x7fff0000) | (value & 0xffff);
        // Unlike the media counters, this setter saves, so each assignment persists the row.
        Save();
      }
    }

    int IComparable.CompareTo(object obj)
    {
      // Orders persons by their ToString text; a null or non-person argument throws an
      // ArgumentException naming this type.
      IDbPerson pPerson = obj as IDbPerson;
      if (pPerson != null)
      {
        return this.ToString().CompareTo(pPerson.ToString());
      }
      else
      {
        StringBuilder sbException = new StringBuilder();
        sbException.AppendFormat("Object is not a(n) {0}", GetType().Name);
        throw new System.ArgumentException(sbException.ToString());
      }
    }

    /// <summary>
    /// When AncestryUnsyncableSaving.IsAnsyncableSaving is set and UpdateDate is the only changed
    /// field, compared ignoring case, the current SyncVersion is kept. Every other save takes the
    /// base class value.
    /// </summary>
    protected override long GetSyncVersionForSaving()
    {
      // This change is happen because of the restriction of increment/decrement the SyncVersion to keep sync when make change in the application

      if (AncestryUnsyncableSaving.IsAnsyncableSaving == true)
      {
        // We don't wanna to update SyncVersion when the only field is updated is UpdateDate
        var keysOfChangedFields = DataObject.GetKeysOfChangedValues();
        if (keysOfChangedFields.Count() == 1 && keysOfChangedFields.First().Equals(ColumnTitleUpdateDate, StringComparison.OrdinalIgnoreCase))
        {
          return ((IDbSyncVersion)this).SyncVersion;
        }
      }

      return base.GetSyncVersionForSaving();
    }

    public static bool ArePersonNamesSame(object[] person1POD, object[] person2POD)
    {
      // Compares three fixed positions of two raw value arrays with string equality. The
      // null-conditional index yields null for a null array, so two null arrays match, and a null
      // array matches one whose three positions are null.
      return (string)person1POD?[26] == (string)person2POD?[26]
          && (string)person1POD?[27] == (string)person2POD?[27]
          && (string)person1POD?[28] == (string)person2POD?[28];
    }

    /// <summary>
    /// Shared by every person through GetMetaData; as a public static field, reassigning it changes
    /// the metadata for all instances.
    /// </summary>
    public static FenriLinPersonMetaData MetaData = new FenriLinPersonMetaData();
  }
}
