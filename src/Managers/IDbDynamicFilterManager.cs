/*
 * Declares the contract for a manager of stored dynamic filters. It covers lookup, insert, save
 * and removal of IDbDynamicFilter objects, freezing and refreshing filters by filterID, and
 * reading a filter's person IDs. It also carries a colour-coded person-group API, many of whose
 * members are marked Obsolete. Callers get a filter object from Get, InsertObject or
 * AddDynamicFilter and pass it back to SaveObject or RemoveObject, while most other members
 * address filters by integer ID. Two events report filter changes, and three void methods handle
 * queuing and pausing of filter updates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using TaldaTor.Shared.Data;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>
	/// Extends IDbDataManager, so implementers also supply that base contract. Filter IDs here are
	/// int, while person and group IDs are long.
	/// </summary>
	public interface IDbDynamicFilterManager : IDbDataManager
	{
		IDbDynamicFilter Get(int id);
		/// <summary>
		/// The object array is untyped, so the compiler does not check the order or types of its
		/// elements; they follow the implementation's convention.
		/// </summary>
		IDbDynamicFilter InsertObject(object[] data);
		/// <summary>
		/// Save and remove report their outcome as a bool that callers should check.
		/// </summary>
		bool SaveObject(IDbDynamicFilter dbDO);
		bool RemoveObject(IDbDynamicFilter dbDO);
		/// <summary>
		/// GetAll returns an IList with Count and indexing. EnumerateAllObjects promises only an
		/// IEnumerable, so a caller that needs to iterate twice or count should copy it first.
		/// </summary>
		IList<IDbDynamicFilter> GetAll();
		IEnumerable<IDbDynamicFilter> EnumerateAllObjects();
		/// <summary>
		/// Froze and Unfroze are a void pair keyed by filterID, so the caller gets no result saying
		/// whether the state changed.
		/// </summary>
		void Froze(int filterID);
		void Unfroze(int filterID);
		/// <summary>
		/// forceRefresh defaults to false; callers pass true to request the refresh explicitly.
		/// </summary>
		void RefreshFilter(int filterID, bool forceRefresh = false);
		/// <summary>
		/// Person IDs come back as long even though filterID is int.
		/// </summary>
		IEnumerable<long> GetDynamicFilterPersons(int filterID);
		void RemoveAllFiltersItems(int rootFilterID, bool removeRoot = false);
		/// <summary>
		/// frozen and personsValid have no defaults, so every caller must choose both. color is
		/// nullable and may be omitted as null.
		/// </summary>
		IDbDynamicFilter AddDynamicFilter(IEnumerable<long> persons, string name, DynamicFilterType type, long rootPersonID, Color? color, bool frozen, bool personsValid);
		/// <summary>
		/// This overload and the ones through CreateColorGroupWoPersons return a long group ID.
		/// Their Obsolete attribute sets no error flag, so calls compile with a warning naming
		/// CreateGroup on DbManagers.DynamicFilters.
		/// </summary>
		[Obsolete("Use CreateGroup from DbManagers.DynamicFilters")]
		long CreateCurrentPersonGroup(long personId, IEnumerable<Color> colors);

		/// <summary>
		/// With the params overload below, a call passing only personId binds to the params form
		/// with an empty array. Plain Color arguments also reach it, because they convert
		/// implicitly to Color?.
		/// </summary>
		[Obsolete("Use CreateGroup from DbManagers.DynamicFilters")]
		long CreateCurrentPersonGroup(long personId, IEnumerable<Color?> nullableColors);

		[Obsolete("Use CreateGroup from DbManagers.DynamicFilters")]
		long CreateCurrentPersonGroup(long personId, params Color?[] nullableColors);

		[Obsolete("Use CreateGroup from DbManagers.DynamicFilters")]
		long CreateGroup(IEnumerable<long> persons, Color color, long rootPerson, DynamicFilterType type);

		[Obsolete("Use CreateGroup from DbManagers.DynamicFilters")]
		long CreateCustomGroup(IEnumerable<long> persons, Color? color, string name);
		/// <summary>
		/// Takes four person-ID sets, each with its own colour, plus a root person and an
		/// includeDescendants flag.
		/// </summary>
		[Obsolete("Use CreateGroup from DbManagers.DynamicFilters")]
		long Create4ColorGroup(IEnumerable<long> groupFatherFather, Color colorFatherFather, IEnumerable<long> groupFatherMother, Color colorFatherMother, IEnumerable<long> groupMotherFather, Color colorMotherFather, IEnumerable<long> groupMotherMother, Color colorMotherMother, long rootPerson, bool includeDescendants);

		[Obsolete("Use CreateGroup from DbManagers.DynamicFilters")]
		long CreateColorGroupWoPersons(long rootPerson, DynamicFilterType groupType, Color[] colors);
		/// <summary>
		/// This member and its async twin are Obsolete without a message, so the warning names no
		/// replacement. The async form's CancellationToken defaults to none.
		/// </summary>
		[Obsolete]
		IEnumerable<Color> GetColorsForPerson(long personId);

		[Obsolete]
		Task<IEnumerable<Color>> GetColorsForPersonAsync(long personId, CancellationToken ct = default(CancellationToken));

		/// <summary>
		/// Returns Color?, so callers must handle a null result.
		/// </summary>
		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		Color? ColorForGroup(long personId, DynamicFilterType type);

		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<Color> ColorsForFourColorGroup(long personId, bool includeDescendants);

		[Obsolete("Use CreateGroup, UpdateCustomGroup or GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<Color?> GetColorsForCurrentPerson(long personId);

		/// <summary>
		/// persons defaults to null, so colour and name can be passed without a member list. How
		/// null is treated is left to the implementation.
		/// </summary>
		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		void UpdateCustomGroup(long groupId, Color? color, string name, IEnumerable<long> persons = null);

		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<PersonGroup> GetGroups(long personId, Color color);

		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<long> GetPersonsForGroup(long groupId);

		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<long> RootPersonsInFourColorGroup(long personId, bool includeDescendants);

		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<long> GetPersons(long groupId);

		[Obsolete("Use any of these methods to create, modify and delete groups: CreateGroup, UpdateCustomGroup, DeleteGroup, DeleteAllGroups, DeletePersonAllGroups, AddPersonToGroup")]
		void SetPersons(long groupId, IEnumerable<long> persons);
		
		/// <summary>
		/// Both DeleteGroup overloads take long. A call with a single long argument therefore binds
		/// to the groupId overload below; this one needs the type as well.
		/// </summary>
		[Obsolete("Use any of these methods to create, modify and delete groups: CreateGroup, UpdateCustomGroup, DeleteGroup, DeleteAllGroups, DeletePersonAllGroups, AddPersonToGroup")]
		void DeleteGroup(long personId, DynamicFilterType type);

		[Obsolete("Use any of these methods to create, modify and delete groups: CreateGroup, UpdateCustomGroup, DeleteGroup, DeleteAllGroups, DeletePersonAllGroups, AddPersonToGroup")]
		void DeleteGroup(long groupId);

		[Obsolete("Use any of these methods to create, modify and delete groups: CreateGroup, UpdateCustomGroup, DeleteGroup, DeleteAllGroups, DeletePersonAllGroups, AddPersonToGroup")]
		void DeletePersonAllGroups(long personId);

		[Obsolete("Use any of these methods to create, modify and delete groups: CreateGroup, UpdateCustomGroup, DeleteGroup, DeleteAllGroups, DeletePersonAllGroups, AddPersonToGroup")]
		void DeleteAllGroups();

		[Obsolete("Use any of these methods to create, modify and delete groups: CreateGroup, UpdateCustomGroup, DeleteGroup, DeleteAllGroups, DeletePersonAllGroups, AddPersonToGroup")]
		void AddPersonToGroup(PersonAddToGroupInfo personAddToGroup);

		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<PersonGroupBaseInfo> GetGroupsForPerson(long personId, DynamicFilterType groupType);

		[Obsolete("Use GetGroupAsync or GetGroups and linq query based on the result of the GetGroups result")]
		IEnumerable<PersonGroupKeyInfo> GetGroupsForPersonFourColors(long personId);

		[Obsolete("use GetGroupsAsync or GetGroups and filter to return only filter sets with type == DynamicFilterType.FourColorsAncestorsDescendants")]
		IEnumerable<PersonGroupKeyInfo> GetGroupsForPersonFourColorAncestorsDescendants(long personId);

		/// <summary>
		/// countPersons defaults to false.
		/// </summary>
		[Obsolete("GetGroups will return all groups")]
		IEnumerable<PersonGroup> GetAllGroups(bool countPersons = false);

		/// <summary>
		/// Not marked Obsolete, and several attribute messages above name GetGroupsAsync or
		/// GetGroupAsync as the replacement.
		/// </summary>
		Task<IEnumerable<PersonGroup>> GetGroupsAsync(long personId, CancellationToken ct = default(CancellationToken));

		[Obsolete("use CreateGroup and then UpdateCustomGroup")]
		void UpdateFourColorGroup(long personId, IEnumerable<long> groupFatherFather, IEnumerable<long> groupFatherMother, IEnumerable<long> groupMotherFather, IEnumerable<long> groupMotherMother);

		/// <summary>
		/// Not marked Obsolete. It takes the IDs of deleted persons and returns nothing.
		/// </summary>
		void RecalculateCustomGroups(IEnumerable<long> deletedPersons);

		long GetOldestAncestorIdInPersonGroup(long groupId, long personId);
		/// <summary>
		/// applyData is a list of string-int pairs. Person IDs come back as int here, unlike the
		/// long IDs used by the group members.
		/// </summary>
		List<int> GetPersonsFromFilterData(List<Tuple<string, int>> applyData);
		int GetPersonsCountInFilterItemList(int filterItemId);
		List<int> GetPersonsFromFilterItemList(int filterItemId);
		/// <summary>
		/// Takes int person IDs and returns a string, not an int ID like the filterItemId accepted
		/// by the two methods above.
		/// </summary>
		string CreateTempFilterItemListWithIDs(List<int> personIDs);
		
		/// <summary>
		/// These three update members return nothing and hand back no handle, so nothing here makes
		/// each pause be followed by a resume.
		/// </summary>
		void AddFilterToUpdate(int filterId);

		void PauseFiltersUpdate();

		void ResumeFiltersUpdate();
		
		/// <summary>
		/// Uses the generic EventHandler&lt;T&gt; with an IDbDynamicFilter as the argument rather
		/// than an EventArgs subclass.
		/// </summary>
		event EventHandler<IDbDynamicFilter> DynamicFilterUpdated;

		/// <summary>
		/// Carries plain EventArgs, so subscribers are not told which filters are meant.
		/// </summary>
		event EventHandler DynamicFiltersInvalidated;
	}
}
