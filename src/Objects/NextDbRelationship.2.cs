/*
 * Links two people through one data object whose fields are read and written by column name. Most
 * members hand the work to managers reached through the relationship manager's NextDB, passing
 * this record so that its facts, notes, media, child relationships and source links are found
 * through it. Changing a partner ID moves the summed media and source counts of the relationship's
 * facts from the old person to the new one. When the database IsPrivitized and either partner is
 * living, the fact queries return empty results. Preferred marriage facts are mirrored onto any
 * partner whose preferred relationship is this record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Extensions;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
	/// <summary>
	/// Wraps one data object. The manager given at construction handles every lookup into other
	/// records and is also returned as DbDataManager.
	/// </summary>
	public sealed class NextDbRelationship : NextDbRecord, IDbRelationship
	{
		/// <summary>
		/// A single static instance, returned by GetMetaData for every relationship.
		/// </summary>
		public static NextDbRelationshipMetaData MetaData = new NextDbRelationshipMetaData();

		/// <summary>
		/// Keys into DataObject.Fields. The getters and setters below index by these names, so they
		/// must match the stored column names.
		/// </summary>
		public const string ColumnTitlePerson1ID = "Person1ID";
		public const string ColumnTitlePerson2ID = "Person2ID";
		public const string ColumnTitleRelType = "RelType";
		public const string ColumnTitleStatus = "Status";
		public const string ColumnTitleNature = "Nature";
		public const string ColumnTitleOrder1 = "Order1";
		public const string ColumnTitleOrder2 = "Order2";
		public const string ColumnTitlePrivate = "Private";
		public const string ColumnTitleCreateDate = "CreateDate";
		public const string ColumnTitleUpdateDate = "UpdateDate";
		public const string ColumnTitleUID = "UID";

		/// <summary>
		/// The only link to the rest of the database. Every person, fact, note, media and citation
		/// lookup goes through its NextDB.
		/// </summary>
		private IDbRelationshipManager _manager;

		public NextDbRelationship(IDataObject dataObj, IDbRelationshipManager manager)
			: base(dataObj)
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
				// Unboxing cast: the field must hold a DateTime, or the cast throws.
				return (DateTime)DataObject.Fields[ColumnTitleCreateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleCreateDate] = value;
			}
		}
		public override DateTime UpdateDate
		{
			get
			{
				return (DateTime)DataObject.Fields[ColumnTitleUpdateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleUpdateDate] = value;
			}
		}

		/// <summary>
		/// Sums MediaLinkedCount over the list, and an empty list gives 0. For example, facts
		/// carrying 2 and 3 linked media give 5.
		/// </summary>
		private int GetMediaCount(IList<IDbFact> facts)
		{
			int c = 0;
			foreach (IDbFact fact in facts)
				c += fact.MediaLinkedCount;
			return c;
		}

		private int GetSourceCount(IList<IDbFact> facts)
		{
			int c = 0;
			foreach (IDbFact fact in facts)
				c += fact.SourceCount;
			return c;
		}

		/// <summary>
		/// Adds signed deltas to one person's counters, so negative values subtract. Nothing
		/// happens for an ID of 0 or below or for a person the manager does not find. Save runs
		/// only when at least one delta is nonzero, so moving a relationship with no media or
		/// sources writes nothing.
		/// </summary>
		private void UpdatePersonCounts(int personID, int mediaCount, int sourceCount)
		{
			if (personID > 0)
			{                
				IDbPerson p = _manager.NextDB.DbPersonManager.Get(personID);
				if (p == null)
					return;

				if (mediaCount != 0)
					p.MediaIndirectlyLinkedCount = p.MediaIndirectlyLinkedCount + mediaCount;
				if (sourceCount != 0)
					p.SourceCount = p.SourceCount + sourceCount;
				if (mediaCount != 0 || sourceCount != 0)
					p.Save();
			}
		}

		int IDbRelationship.Person1ID
		{
			get
			{
				return (GetNInt32Data(ColumnTitlePerson1ID) ?? 0);
			}
			set
			{
				// The counts are taken before the ID changes. Facts is empty when privatization
				// hides a living partner, so both totals are 0 and no counts move.
				IList<IDbFact> preMoveFacts = ((IDbRelationship)this).Facts;
				int preMoveMediaCount = GetMediaCount(preMoveFacts);
				int preMoveSourceCount = GetSourceCount(preMoveFacts);

				// The old partner loses the totals, then the field changes, then the new partner
				// gains them. For example, facts with 2 and 3 media move 5 from person 10 to
				// person 12. Assigning 0 has the second call do nothing, because its ID is not
				// positive.
				UpdatePersonCounts(GetNInt32Data(ColumnTitlePerson1ID) ?? 0, -preMoveMediaCount, -preMoveSourceCount);
				// Zero is stored as null, and the getter's ?? 0 turns it back into 0.
				DataObject.Fields[ColumnTitlePerson1ID] = value != 0 ? value : (int?)null;
				UpdatePersonCounts(value, preMoveMediaCount, preMoveSourceCount);
			}
		}
		int IDbRelationship.Person2ID
		{
			get
			{
				return (GetNInt32Data(ColumnTitlePerson2ID) ?? 0);
			}
			set
			{
				// Does the same count move as Person1ID, on the second partner's field.
				IList<IDbFact> preMoveFacts = ((IDbRelationship)this).Facts;
				int preMoveMediaCount = GetMediaCount(preMoveFacts);
				int preMoveSourceCount = GetSourceCount(preMoveFacts);

				UpdatePersonCounts(GetNInt32Data(ColumnTitlePerson2ID) ?? 0, -preMoveMediaCount, -preMoveSourceCount);
				DataObject.Fields[ColumnTitlePerson2ID] = value != 0 ? value : (int?)null;
				UpdatePersonCounts(value, preMoveMediaCount, preMoveSourceCount);
			}
		}
		int IDbRelationship.Status
		{
			get
			{
				return GetInt32Data(ColumnTitleStatus);
			}
			set
			{
				DataObject.Fields[ColumnTitleStatus] = value;
			}
		}
		int IDbRelationship.Nature
		{
			get
			{
				return GetInt32Data(ColumnTitleNature);
			}
			set
			{
				DataObject.Fields[ColumnTitleNature] = value;
			}
		}

		int IDbRelationship.Order1
		{
			get
			{
				return GetInt32Data(ColumnTitleOrder1);
			}
			set
			{
				DataObject.Fields[ColumnTitleOrder1] = value;
			}
		}

		int IDbRelationship.Order2
		{
			get
			{
				return GetInt32Data(ColumnTitleOrder2);
			}
			set
			{
				DataObject.Fields[ColumnTitleOrder2] = value;
			}
		}

		bool IDbRelationship.Private
		{
			get
			{
				// Unlike the other fields, this one is read through the GetData extension by an
				// internal order value, not by a column name.
				return this.GetData<bool>(NextDbRelationshipDataInternalOrder.Private);
			}
			set
			{
				this.SetData(NextDbRelationshipDataInternalOrder.Private, value);
			}
		}

		/// <summary>
		/// For a marriage fact, each partner whose PreferredRelationshipId equals this ID also has
		/// the fact set preferred on the person. The value returned comes only from the fact
		/// manager's call on this relationship.
		/// </summary>
		bool IDbRelationship.SetFactPreferred(IDbFact fact)
		{

			if (fact.FactTypeId == (int)NextDbFact.FactTypes.ntyMarriage)
			{
				int person1 = GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
				int person2 = GetNInt32Data(ColumnTitlePerson2ID) ?? 0;
				if (person1 > 0)
				{
					IDbPerson p = _manager.NextDB.DbPersonManager.Get(person1);
					if (p != null && p.PreferredRelationshipId == this.ID)
						p.SetFactPreferred(fact);
				}
				if (person2 > 0)
				{
					IDbPerson p = _manager.NextDB.DbPersonManager.Get(person2);
					if (p != null && p.PreferredRelationshipId == this.ID)
						p.SetFactPreferred(fact);
				}
			}

			return _manager.NextDB.DbFactManager.SetFactPreferred(this, fact);
		}

		/// <summary>
		/// Mirrors SetFactPreferred. Partners that prefer this relationship clear the marriage type
		/// as well, while other fact types affect only this relationship.
		/// </summary>
		bool IDbRelationship.ClearFactPreferred(int factTypeId)
		{
			if (factTypeId == (int)NextDbFact.FactTypes.ntyMarriage)
			{
				int person1 = GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
				int person2 = GetNInt32Data(ColumnTitlePerson2ID) ?? 0;
				if (person1 > 0)
				{
					IDbPerson p = _manager.NextDB.DbPersonManager.Get(person1);
					if (p != null && p.PreferredRelationshipId == this.ID)
						p.ClearFactPreferred(factTypeId);
				}
				if (person2 > 0)
				{
					IDbPerson p = _manager.NextDB.DbPersonManager.Get(person2);
					if (p != null && p.PreferredRelationshipId == this.ID)
						p.ClearFactPreferred(factTypeId);
				}
			}
			return _manager.NextDB.DbFactManager.ClearFactPreferred(this, factTypeId);
		}

		IDbFact IDbRelationship.GetFactPreferred(int factTypeId)
		{
			// Returns null when the database IsPrivitized and either partner is living, without
			// calling the fact manager.
			if(_manager.NextDB.IsPrivitized && ((IDbRelationship)this).IsLivingPersonInRelationship)
				return null;

			return _manager.NextDB.DbFactManager.GetFactPreferred(this, factTypeId);
		}

		IList<IDbFact> IDbRelationship.GetFacts(int factTypeId)
		{
			if (_manager.NextDB.IsPrivitized && ((IDbRelationship)this).IsLivingPersonInRelationship)
				return new List<IDbFact>();

			// Wraps the single type in an array for the manager's overload that takes several
			// types.
			return _manager.NextDB.DbFactManager.GetFacts(this, new int[] { factTypeId });
		}

		bool IDbRelationship.IsLivingPersonInRelationship
		{
			get
			{
				// A missing ID reads as 0 and is skipped. IsLiving(true) is asked of each partner
				// that is set, and the || stops after the first living one, so person 2 is not
				// loaded in that case.
				int person1 = GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
				int person2 = GetNInt32Data(ColumnTitlePerson2ID) ?? 0;

				return (person1 > 0 ? _manager.NextDB.DbPersonManager.Get(person1).IsLiving(true) : false)
						|| (person2 > 0 ? _manager.NextDB.DbPersonManager.Get(person2).IsLiving(true) : false);
			}
		}
		IDbFact IDbRelationship.CreateFact(int id, int factType)
		{
			return _manager.NextDB.DbFactManager.CreateFact(this, id, factType);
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
				// Facts, FactCount, PreferredFacts, GetFacts and GetFactPreferred run the same
				// privacy check first, so they hide data together.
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
			get
			{
				// Notes are not filtered by privatization, unlike the fact members.
				return _manager.NextDB.DbNoteManager.GetNotes(this);
			}
		}
		bool IDbRelationship.Remove(IDbFact fact)
		{
            //NDB-10382  Remove prefered flag from person rec for a marriage fact deleted from the relationship record
            IDbPerson person1 = null;
            IDbPerson person2 = null;

            // Uses the interface ID getters, so a null field reads as 0 and no person is loaded
            // for it.
            if (((IDbRelationship) this).Person1ID > 0) {
                person1 = _manager.NextDB.DbPersonManager.Get(((IDbRelationship) this).Person1ID);
                // A partner's preferred marriage is cleared only when it is this same fact,
                // compared by ID.
                if (person1 != null && fact.FactTypeId == (int) NextDbFact.FactTypes.ntyMarriage) {
                    IDbFact marriageFact = person1.GetFactPreferred((int) NextDbFact.FactTypes.ntyMarriage);
                    if (marriageFact != null && marriageFact.ID == fact.ID) {
                        person1.ClearFactPreferred((int) NextDbFact.FactTypes.ntyMarriage);
                    }
                }
            }
            // Partner 2 gets the same check. Each person loaded here is kept for the count update
            // below.
            if (((IDbRelationship) this).Person2ID > 0) {
                person2 = _manager.NextDB.DbPersonManager.Get(((IDbRelationship) this).Person2ID);
                if (person2 != null && fact.FactTypeId == (int) NextDbFact.FactTypes.ntyMarriage) {
                    IDbFact marriageFact = person2.GetFactPreferred((int) NextDbFact.FactTypes.ntyMarriage);
                    if (marriageFact != null && marriageFact.ID == fact.ID) {
                        person2.ClearFactPreferred((int) NextDbFact.FactTypes.ntyMarriage);
                    }
                }
            }

            //source count recalculation
            if (person1 != null) {
                // Each partner's source count is lowered by the fact's own source count, matching
                // what the ID setters move. Each partner is then saved.
                person1.SourceCount -= fact.SourceCount;
                person1.Save();
            }
            if (person2 != null) {
                person2.SourceCount -= fact.SourceCount;
                person2.Save();
            }

            //detach the fact from the relationship object
            fact.LinkId = 0;
            fact.TableId = 0;
            fact.Save();
			return true;					
		}
		bool IDbRelationship.Remove(IDbNote note)
		{
			// Removal is left to the note manager, and no person counts change here, unlike
			// removing a fact.
			return _manager.NextDB.DbNoteManager.RemoveObject(note);
		}

		IList<IDbChildRelationship> IDbRelationship.ChildRelationships
		{
			get
			{
				// Child relationships are returned without the privacy check used for facts.
				return _manager.NextDB.DbChildRelationshipManager.GetChildRelationships(this);
			}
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
            // Removal is left to the child relationship manager, and nothing on the partners
            // changes here.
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
		/// Adds amount to both partners' MediaIndirectlyLinkedCount and saves each one, with a
		/// negative amount to subtract. Partners with no ID are skipped. For example, amount 1 with
		/// both partners set raises each by 1 and saves twice. Unlike UpdatePersonCounts, it saves
		/// even when amount is 0.
		/// </summary>
		public void UpdateMediaCounts(int amount)
		{
			//update media counts for linked people
			int tmp = GetNInt32Data(ColumnTitlePerson1ID) ?? 0;
			if (tmp > 0)
			{
				// The ID is read again with GetInt32Data once the nullable read has shown it is
				// positive.
				IDbDataObject obj = (IDbDataObject)_manager.NextDB.DbPersonManager.Get(GetInt32Data(ColumnTitlePerson1ID));
				obj.MediaIndirectlyLinkedCount += amount;
				obj.Save();
			}

			// The second partner is handled the same way, reusing tmp for its ID.
			tmp = GetNInt32Data(ColumnTitlePerson2ID) ?? 0;
			if (tmp > 0)
			{
				IDbDataObject obj = (IDbDataObject)_manager.NextDB.DbPersonManager.Get(GetInt32Data(ColumnTitlePerson2ID));
				obj.MediaIndirectlyLinkedCount += amount;
				obj.Save();
			}

		}
        
        void IDbRelationship.Remove(IDbMediaFile mediaFile)
		{
			// Only the media link manager's removal runs here. This method itself does not call
			// UpdateMediaCounts.
			_manager.NextDB.DbMediaLinkManager.RemoveMediaFile(this, mediaFile);					
		}

		IList<long> IDbRelationship.MediaFilesIds(bool includePrivate)
		{
			// The includePrivate flag is passed through unchanged to the media file manager.
			return  _manager.NextDB.DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
		}
		IList<IDbMediaFile> IDbRelationship.MediaFiles
		{
			get
			{
				return _manager.NextDB.DbMediaFileManager.GetMediaFiles(this);
			}
		}
		IDbMediaLink IDbRelationship.GetMediaLink(int mediaId)
		{
			return _manager.NextDB.DbMediaLinkManager.GetMediaLink(mediaId, this);
		}

		IList<IDbSourceLink> IDbRelationship.AssociatedSourceLinks
		{
			get
			{
				// Source links come from the citation link manager and are not filtered by
				// privatization.
				return _manager.NextDB.DbCitationLinkManager.GetAssociatedSourceLinks(this);
			}
		}

		#region IComparable Members

		/// <summary>
		/// Orders relationships by their ToString text, using string CompareTo. Any other object,
		/// including null, throws ArgumentException with this class's type name.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			IDbRelationship my = obj as IDbRelationship;

			if (my != null)
				return this.ToString().CompareTo(my.ToString());

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
			throw new System.ArgumentException(sb.ToString());
		}

		#endregion

    }
}
