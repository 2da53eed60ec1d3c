using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.DataObjectProvider.Journal;
using VELBELIO.Data.NextDB.Commands;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>Interface ChildRelationship database manager</summary>
	public interface IDbChildRelationshipManager : IDbDataManager
	{
		/// <summary>
		/// Raised on child-relationship saves; it sits alongside the Saving, Saved and PostSaved
		/// events every manager inherits from IDbDataManager.
		/// </summary>
		event EventHandler<DataEventArgs> ChildRelationshipSaved;
		/// <summary>
		/// Exposes the IChildProvider for callers that use the provider layer instead of this
		/// manager.
		/// </summary>
		IChildProvider ChildRelationshipProvider { get; }
		/// <summary>
		/// Links a person as a child of a relationship without giving the privacy, order and nature
		/// values that the longer overload takes explicitly.
		/// </summary>
		IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship);
		/// <summary>
		/// Full form. By the summary of GetPreferredChildRelationship, isPrivate and order decide
		/// which link is preferred, so pass them with care; either nature value may be null.
		/// </summary>
		IDbChildRelationship CreateChildRelationship(IDbPerson person, IDbRelationship relationship, bool isPrivate, int order, int? nature1, int? nature2);

		/// <summary>Gets a ChildRelationship.</summary>
		/// <param name="id">ChildRelationship ID</param>
		/// <returns>Data object if it has been found, otherwise <c>null</c></returns>
		IDbChildRelationship Get(int id);

		/// <summary>Adds a PersonParentLink into the manager.</summary>
		/// <param name="data">Object data</param>
		/// <returns>New data object instance if succeded, otherwise </returns>
		IDbChildRelationship InsertObject(object[] data);

		/// <summary>Saves a PersonParentLink.</summary>
		/// <param name="dbDO">Data object to be saved</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool SaveObject(IDbChildRelationship dbDO);

		/// <summary>Removes a PersonParentLink from the manager.</summary>
		/// <param name="dbDO">Data object to be removed</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool RemoveObject(IDbChildRelationship dbDO);

		/// <summary>
		/// Resets the child order of all children.
		/// </summary>
		void ClearChildSortOrder();

		/// <summary>Gets a ChildRelationship for person</summary>
		/// <param name="person">PersonIDduals ID</param>
		/// <returns>PersonParentLink enumeration</returns>
		IList<IDbChildRelationship> GetChildRelationships(IDbPerson person);

		/// <summary>Gets a ChildRelationship for given relationship.</summary>
		/// <param name="relationship">Relationship</param>
		/// <returns>PersonParentLink objects</returns>
		IList<IDbChildRelationship> GetChildRelationships(IDbRelationship relationship);

		/// <summary>
		/// Returns the preferred <see cref="IDbChildRelationship"/> for the given person.
		/// This is determined based on the IsPrivate value of the associations, and the
		/// order in which they are specified.
		/// </summary>
		/// <param name="person"></param>
		IDbChildRelationship GetPreferredChildRelationship(IDbPerson person);

		/// <summary>
		/// Sets the prefered <see cref="IDbChildRelationship"/> for the given person.
		/// </summary>
		/// <param name="person"></param>
		/// <param name="childRelationship">Pass null to clear the preferred child relationship.</param>
		void SetPreferredChildRelationship(IDbPerson person, IDbChildRelationship childRelationship);

		/// <summary>
		/// Gets all data objects found from manager.
		/// </summary>
		/// <returns>List of data objects</returns>
		IEnumerable<IDbChildRelationship> EnumerateAllObjects();

		/// <summary>
		/// filters and processes child relationships satisfying the sqlFilter
		/// </summary>
		/// <param name="action">action to process data objects</param>
		/// <param name="sqlFilter">sql filter</param>
		/// <param name="parameters">parameters of sql filter</param>
		void FilterAndProcess(Action<IDbChildRelationship> action, string sqlFilter, params object[] parameters);

		/// <summary>
		/// this function iterates throw database calling the callback function on each row
		/// </summary>
		/// <param name="callback"></param>
		void IterateChildRelationship(Action<long, long> callback);
	}
}
