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
	/// Manages dynamic filters and the colour groups of persons built on top of them.
	/// </summary>
	public interface IDbDynamicFilterManager : IDbDataManager
	{
		#region General methods
		IDbDynamicFilter Get(int id);
		IDbDynamicFilter InsertObject(object[] data);
		bool SaveObject(IDbDynamicFilter dbDO);
		bool RemoveObject(IDbDynamicFilter dbDO);
		IList<IDbDynamicFilter> GetAll();
		IEnumerable<IDbDynamicFilter> EnumerateAllObjects();
		#endregion

		#region Groups Methods
		/// <summary>
		/// A frozen filter keeps its stored persons instead of being recalculated. personsValid
		/// states whether the given persons can be stored as the current result.
		/// </summary>
		IDbDynamicFilter AddDynamicFilter(IEnumerable<long> persons, string name, DynamicFilterType type, long rootPersonID, Color? color, bool frozen, bool personsValid);


		/// <summary>
		/// Freezing stops a filter from refreshing its persons until Unfroze is called.
		/// </summary>
		void Froze(int filterID);
		void Unfroze(int filterID);

		/// <summary>
		/// forceRefresh asks for a recalculation even when the filter would otherwise be considered
		/// current.
		/// </summary>
		void RefreshFilter(int filterID, bool forceRefresh = false);

		IEnumerable<long> GetDynamicFilterPersons(int filterID);
		void RemoveAllFiltersItems(int rootFilterID, bool removeRoot = false);

		//Create groups
		long CreateCurrentPersonGroup(long personId,
		IEnumerable<Color> colors);
		/// <summary>
		/// The three overloads accept colours in different forms. The nullable forms let an entry
		/// be left without a colour.
		/// </summary>
		long CreateCurrentPersonGroup(long personId,
			IEnumerable<Color?> nullableColors);
		long CreateCurrentPersonGroup(long personId,
			params Color?[] nullableColors);
		long CreateGroup(IEnumerable<long> persons, Color color, long rootPerson, DynamicFilterType type);
		long CreateCustomGroup(IEnumerable<long> persons, Color? color, string name);
		/// <summary>
		/// Takes one person set and one colour for each grandparent line, in the order father's
		/// father, father's mother, mother's father, mother's mother.
		/// </summary>
		long Create4ColorGroup(IEnumerable<long> groupFatherFather, Color colorFatherFather,//1 - painting group for faher
			IEnumerable<long> groupFatherMother, Color colorFatherMother,//2 - painting group for mother
			IEnumerable<long> groupMotherFather, Color colorMotherFather,
			IEnumerable<long> groupMotherMother, Color colorMotherMother,
			long rootPerson, bool includeDescendants);
		/// <summary>
		/// Creates the group record and its colours without assigning any persons.
		/// </summary>
		long CreateColorGroupWoPersons(long rootPerson, DynamicFilterType groupType, Color[] colors);
		//Simple group methods
		IEnumerable<Color> GetColorsForPerson(long personId);
		Task<IEnumerable<Color>> GetColorsForPersonAsync(long personId, CancellationToken ct = default);
		Color? ColorForGroup(long personId, DynamicFilterType type);
		IEnumerable<Color> ColorsForFourColorGroup(long personId, bool includeDescendants);
		///<summary>
		///Get personId for persons in the group
		///</summary>
		///<param name="groupId"> Id of group</param>
		IEnumerable<long> GetPersonsForGroup(long groupId);
		///<summary>
		///Got ids of persons that make root of 4 colors groups
		///</summary>
		///<param name="personId"> Id of person</param>
		///<param name="includeDescendants"> If descendants are included </param>
		IEnumerable<long> RootPersonsInFourColorGroup(long personId, bool includeDescendants);
		///<summary>
		///Color for the group
		///</summary>
		///<param name="personId"> Id of person</param>
		IEnumerable<Color?> GetColorsForCurrentPerson(long personId);
		///<summary>
		///Get persons in group
		///</summary>
		///<param name="groupId"> Id of group</param>
		IEnumerable<long> GetPersons(long groupId);
		///<summary>
		///Set Persons in group
		///</summary>
		///<param name="groupId"> Id of group</param>
		///<param name="persons"> List of person</param>
		void SetPersons(long groupId, IEnumerable<long> persons);
		///<summary>
		///Delete one Group
		///</summary>
		///<param name="personId"> Id of person</param>
		///<param name="type"> Type of group</param>
		void DeleteGroup(long personId, DynamicFilterType type);
		///<summary>
		///Delete group for color
		///</summary>
		///<param name="groupId"> Id of group</param>
		void DeleteGroup(long groupId);


		///<summary>
		///Delete group for personId
		///</summary>
		///<param name="personId">personId</param>
		void DeletePersonAllGroups(long personId);

		///<summary>
		///Delete all groups
		///</summary>
		void DeleteAllGroups();

		/// <summary>
		/// When persons is left null, only the colour and name are meant to change.
		/// </summary>
		void UpdateCustomGroup(long groupId, Color? color, string name, IEnumerable<long> persons = null);

		///<summary>
		///Add preson to the group
		///</summary>
		///<param name="personAddToGroup">person and group to add to</param>
		void AddPersonToGroup(PersonAddToGroupInfo personAddToGroup);

		IEnumerable<PersonGroupBaseInfo> GetGroupsForPerson(long personId, DynamicFilterType groupType);
		IEnumerable<PersonGroupKeyInfo> GetGroupsForPersonFourColors(long personId);
		IEnumerable<PersonGroupKeyInfo> GetGroupsForPersonFourColorAncestorsDescendants(long personId);
		/// <summary>
		/// Returns the groups of this person that use the given colour.
		/// </summary>
		IEnumerable<PersonGroup> GetGroups(long personId, Color color);

		
		///<summary>
		///Get all groups
		///</summary>
		IEnumerable<PersonGroup> GetAllGroups(bool countPersons = false);
		Task<IEnumerable<PersonGroup>> GetGroupsAsync(long personId, CancellationToken ct = default);

		///<summary>
		///Update four color group
		///</summary>
		///<param name="groupFatherFather"> List of persons that should be included in group </param>
		///<param name="personId"> Id of person in current path </param>
		void UpdateFourColorGroup(long personId, IEnumerable<long> groupFatherFather, IEnumerable<long> groupFatherMother, IEnumerable<long> groupMotherFather, IEnumerable<long> groupMotherMother);

		///<summary>
		///Should recalculate custom persons after deletion of the persons
		///</summary>
		///<param name="deletedPersons"> Id of deleted persons </param>
		void RecalculateCustomGroups(IEnumerable<long> deletedPersons);

		///<summary>
		///Get the oldest ancestor of a person within a group
		///</summary>
		///<param name="groupId"> Id of a group</param>
		///<param name="personId"> Id of a person to find closest ancestor for</param>
		long GetOldestAncestorIdInPersonGroup(long groupId, long personId);
		#endregion

		/// <summary>
		/// These methods work on filter item lists of int person ids. The group methods above use
		/// long ids.
		/// </summary>
		List<int> GetPersonsFromFilterData(List<Tuple<string, int>> applyData);
		int GetPersonsCountInFilterItemList(int filterItemId);
		List<int> GetPersonsFromFilterItemList(int filterItemId);
		string CreateTempFilterItemListWithIDs(List<int> personIDs);

		void AddFilterToUpdate(int filterId);
		/// <summary>
		/// Pausing collects updates requested through AddFilterToUpdate. Each pause should be
		/// matched by a call to ResumeFiltersUpdate.
		/// </summary>
		void PauseFiltersUpdate();
		void ResumeFiltersUpdate();

		/// <summary>
		/// Raised with the filter whose persons changed.
		/// </summary>
		event EventHandler<IDbDynamicFilter> DynamicFilterUpdated;

		event EventHandler DynamicFiltersInvalidated;
	}
}
