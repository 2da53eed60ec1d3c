/*
 * Manager contract for child relationship records that join a person to a relationship. It covers
 * creation, typed Get/InsertObject/SaveObject/RemoveObject, queries by person or relationship,
 * preferred-link handling, sort-order clearing, enumeration, filtered processing and a raw
 * iteration callback.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Sort;
using TaldaTor.Shared;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.DF.DataObjectProvider;
using System;
using IDataObject = VELBELIO.Data.DF.DataObjects.IDataObject;

namespace VELBELIO.Data.NextDB.Managers
{
	public interface IDbChildRelationshipManager : IDbDataManager
	{
		event EventHandler<DataEventArgs> ChildRelationshipSaved;

		IChildProvider ChildRelationshipProvider { get; }

		IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship);
		/// <summary>
		/// This overload sets privacy, order and two optional nature values; the two-argument form
		/// takes none of these.
		/// </summary>
		IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship, bool isPrivate, int order, int? nature1, int? nature2);
		IDbChildRelationship Get(int id);
		IDbChildRelationship InsertObject(object[] data);
		bool SaveObject(IDbChildRelationship dbDO);
		bool RemoveObject(IDbChildRelationship dbDO);
		void ClearChildSortOrder();
		IList<IDbChildRelationship> GetChildRelationships(IDbPerson person);
		IList<IDbChildRelationship> GetChildRelationships(IDbRelationship relationship);
		IDbChildRelationship GetPreferredChildRelationship(IDbPerson person);
		void SetPreferredChildRelationship(IDbPerson person, IDbChildRelationship childRelationship);

		IEnumerable<IDbChildRelationship> EnumerateAllObjects();

		/// <summary>
		/// Runs action on each record that matches sqlFilter with the given parameters.
		/// </summary>
		void FilterAndProcess(Action<IDbChildRelationship> action, string sqlFilter, params object[] parameters);

		/// <summary>
		/// The callback takes two long arguments.
		/// </summary>
		void IterateChildRelationship(Action<long,long> callback);
	}
}
