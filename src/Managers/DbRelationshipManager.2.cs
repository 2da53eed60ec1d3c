/*
 * Manages relationship records that link two people. It builds new rows from a dictionary of
 * default column values and looks records up by ID or by SQL-style filters through the
 * DbDataManager base. Every raw data object is wrapped in a NextDbRelationship bound to this
 * manager. Batch queries go to the injected IRelationshipProvider, and each returned data object
 * is converted through Get. Saving runs the base handling and then raises RelationshipSaved.
 * Report queries use the provider only when it also implements IRelationshipProviderForReports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Metadata;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>
	/// Manager For DbRelationship
	/// </summary>
	public class DbRelationshipManager : DbDataManager, IDbRelationshipManager, IDbDataManager, IDbRelationshipManagerForReports
	{
		/// <summary>
		/// Assigned once in the constructor; it backs both DataProvider for the base class and
		/// every batch query below.
		/// </summary>
		private IRelationshipProvider _relationshipProvider;

		public DbRelationshipManager(IVelbelioDatabaseNext nextDB, IRelationshipProvider relationshipProvider)
			: base(nextDB)
		{
			_relationshipProvider = relationshipProvider;
		}

		#region protected_methods
		protected override IDataObjectProvider DataProvider { get { return this.RelationshipProvider; } }
		public IRelationshipProvider RelationshipProvider { get { return this._relationshipProvider; } }

		protected override IDbDataObjectMetaData MetaData { get { return NextDbUtil.Relationship; } }

		/// <summary>
		/// OnSaved is needed when the base requires it or when RelationshipSaved has at least one
		/// subscriber.
		/// </summary>
		protected override bool HaveOnSavedToBeCalled { get { return base.HaveOnSavedToBeCalled || this.RelationshipSaved != null; } }

		protected override void OnSaved(DataEventArgs e)
		{
			// Base save handling runs before this manager's event is raised.
			base.OnSaved(e);

			// An event with no subscribers is null, so the call is guarded.
			if (this.RelationshipSaved != null)
			{
				RelationshipSaved(this, e);
			}
		}

		protected override IDbDataObject CreateDbDataObject(IDataObject ido)
		{
			return CreateDbDataObjectImpl(ido);
		}
		#endregion protected_methods

		#region private_methods

		/// <summary>
		/// Each data object the base materializes becomes a NextDbRelationship that keeps a
		/// reference back to this manager.
		/// </summary>
		private NextDbRelationship CreateDbDataObjectImpl(IDataObject ido)
		{
			return new NextDbRelationship(ido, this);
		}

		#endregion private_methods

		#region public_methods
		/// <summary>
		/// Create an Relationship 
		/// </summary>
		/// <param name="person1"></param>
		/// <param name="person2"></param>
		/// <returns></returns>
		public IDbRelationship CreateRelationship(IDbPerson person1, IDbPerson person2)
		{
			// Passing 0 means the caller supplies no explicit ID.
			return this.CreateRelationshipWithID(0, person1, person2);
		}
		/// <summary>
		/// Create an Relationship 
		/// </summary>
		/// <param name="relationshipID"></param>
		/// <param name="person1"></param>
		/// <param name="person2"></param>
		/// <returns></returns>
		public IDbRelationship CreateRelationshipWithID(int relationshipID, IDbPerson person1, IDbPerson person2)
		{
			IDictionary<string, object> values = new Dictionary<string, object>();
			// With 0 the "ID" key is left out, so the inserted row does not get an explicit ID
			// from the caller.
			if (relationshipID != 0) { values["ID"] = relationshipID; }
			// A missing person stores a null column value instead of an ID.
			values["Person1ID"] = (person1 != null ? person1.ID : (int?)null);
			values["Person2ID"] = (person2 != null ? person2.ID : (int?)null);
			// A new relationship starts with type, status, nature and both order columns at 0, and
			// Private set to false.
			values["RelType"] = 0; //CouplesRelType.Unknown
			values["Status"] = 0; //CouplesRelStatus.Unknown
			values["Nature"] = 0; //CouplesRelNature.Unknown
			values["Order1"] = 0;
			values["Order2"] = 0;
			values["Private"] = false;
			
			values["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
			values["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
			values["UID"] = string.Empty; //Default UID to empty
			// The base inserts a row built from these column values and returns it typed as
			// IDbRelationship.
			return InsertNewDataObject<IDbRelationship>(values);
		}
		public IDbRelationship Get(int id) { return (IDbRelationship)this.GetDataObject(id); }
		public IDbRelationship InsertObject(object[] data) { return (IDbRelationship)this.InsertDataObject(data); }
		public bool SaveObject(IDbRelationship dbDO) { return this.SaveDataObject(dbDO); }
		public bool RemoveObject(IDbRelationship dbDO) { return this.RemoveDataObject(dbDO); }

		public int MarriageCount
		{
			// Only rows with both person IDs above zero are counted. A row with Person1ID 5 and a
			// null Person2ID fails the comparison and is left out.
			get { return (Int32)GetNumberOfObjectsByFilter("Person1ID > 0 AND Person2ID > 0"); }
		}

		public IList<int> GetPersonForRelationship(int relationshipId)
		{
			// Stays null when the provider returns null or throws DataIsNotAvailableException, so
			// callers must handle null.
			IList<int> relationships = null;
			try
			{
				var releatedRelationships = RelationshipProvider.GetPersonForRelationship(relationshipId);
				if (releatedRelationships != null)
				{
					// Each ID from the provider is cast to int and collected into a new list.
					relationships = releatedRelationships.Select(id => (int)id).ToList();
				}
			}
			catch (VELBELIO.Data.DF.DataObjectProvider.DataIsNotAvailableException)
			{
			}
			return relationships;
		}

		/// <summary>
		/// Gets a list of relationship that connected to the specified person
		/// </summary>
		/// <param name="person">The person for whom we need the relationships </param>
		/// <returns>a list of relationships</returns>
		public IList<IDbRelationship> GetRelationships(IDbPerson person)
		{
			IList<IDbRelationship> relationships = null;
			
			// A null person gives an empty list rather than null.
			if (person != null)
			{
				// The ID is passed twice because each ? placeholder binds one parameter by
				// position.
				relationships = GetObjectsByFilter<IDbRelationship>(@"Person1ID = ? OR Person2ID = ?", new object[] { person.ID, person.ID });
			}
			else
			{
                relationships = new List<IDbRelationship>();
			}
			return relationships;
		}

		/// <summary>
		/// Retrieve a relationship by two person's IDs
		/// </summary>
		/// <param name="Person1ID"></param>
		/// <param name="Person2ID"></param>
		/// <returns></returns>
		public IDbRelationship GetPeopleRelationship(int Person1ID, int Person2ID)
		{
			// Order matters: asking for (3, 7) does not match a stored row with Person1ID 7 and
			// Person2ID 3.
			return GetObjectByFilter<IDbRelationship>("Person1ID = ? AND Person2ID = ?", Person1ID, Person2ID);
		}

		public IEnumerable<IDbRelationship> EnumerateAllObjects()
		{
			// Wraps the provider's enumeration of every object and converts each data object
			// through Get.
			return new DbObjectsEnumerable<IDbRelationship>(DataProvider.EnumerateAllObjects(false, null), Get<IDbRelationship>);
		}

		public void FilterAndProcess(Action<IDbRelationship> action, string sqlFilter, params object[] parameters)
		{
			this.FilterAndProcess<IDbRelationship>(action, sqlFilter, parameters);
		}

		public void IterateRelationship(Action<long, long, long> callback)
		{
			// The provider is told to use related people only while the database is importing or
			// syncing.
			bool useRelatedPeople = this.NextDB.Importing || this.NextDB.Syncing;			
			this.RelationshipProvider.IterateRelationship(callback, useRelatedPeople);
		}

		public IList<IDbRelationship> GetAll()
		{
			return GetAll<IDbRelationship>();
		}
		#endregion public_methods

		#region IDbRelationshipManager Members

		protected IDbRelationship Get(IDataObject ido)
		{
			return (IDbRelationship)base.Get(ido);
		}

        public IEnumerable<IDbRelationship> GetReleatedRelationshipsSync(IList<int> lookupPersonsIDs, bool isSortedByWife = false)
        {
            var releatedRelationships = RelationshipProvider.GetReleatedRelationships(lookupPersonsIDs, isSortedByWife);
            // Provider results are copied into a list and then each one is converted to an
            // IDbRelationship.
            return releatedRelationships.ToList().ConvertAll<IDbRelationship>(Get);
        }

		public IDictionary<int, IDbRelationship> GetPreferredRelationships(IList<int> lookupPersonsIDs)
		{
			var preferredRelationships = RelationshipProvider.GetPreferredRelationships(lookupPersonsIDs);
			// Keys pass through unchanged, and each value is converted with Get.
			var result = preferredRelationships.ToDictionary(c => c.Key, c => this.Get(c.Value));
			return result;
		}

		public IDictionary<int, IEnumerable<IDbRelationship>> GetPeopleRelationships(IList<int> lookupPersonsIDs)
		{
			Dictionary<int, IEnumerable<IDbRelationship>> peopleReleatedRelationships = new Dictionary<int,IEnumerable<IDbRelationship>>();

			var personeRelationships = RelationshipProvider.GetPeopleRelationships(lookupPersonsIDs);
			foreach (KeyValuePair<int, IEnumerable<IDataObject>> item in personeRelationships)
			{
				// Each person's relationships are converted eagerly into a list, so the result
				// does not depend on later enumeration of the provider data.
				List<IDbRelationship> releatedRelationships = item.Value.Select(this.Get<IDbRelationship>).ToList();
				peopleReleatedRelationships.Add(item.Key, releatedRelationships);
			}

			return peopleReleatedRelationships;
		}
		#endregion

		#region IDbRelationshipManagerForReports Members

		public IDictionary<int, IEnumerable<int>> GetRelationshipsByPersonID(IList<int> lookupPersonsIDs)
		{
			var relationshipManagerForReports = this.RelationshipProvider as IRelationshipProviderForReports;

			// Without report support an empty dictionary is returned rather than null.
			if (relationshipManagerForReports == null) { return new Dictionary<int, IEnumerable<int>>(); }

			return relationshipManagerForReports.GetRelationshipsByPersonID(lookupPersonsIDs);
		}

		public void FixRelationShips()
		{
			// All the work is done by the provider.
			this.RelationshipProvider.FixRelationShips();
		}

        #endregion

        #region Events

        /// <summary>
        /// Raised from OnSaved after the base save handling.
        /// </summary>
        public event EventHandler<DataEventArgs> RelationshipSaved;

        #endregion
    }
}
