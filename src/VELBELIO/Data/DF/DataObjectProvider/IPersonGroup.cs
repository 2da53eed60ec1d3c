/*
 * Declares operations on colored person groups: reading a person's colors and groups, creating,
 * updating, deleting and restoring groups, and managing membership. Several deletions and updates
 * take a string deletionID or updateID, and RestoreAllGroups takes a deletionID of the same kind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Person-group operations, implemented by the person-group manager.</summary>
    public interface IPersonGroup
    {
        /// <summary>
        /// One person may belong to several groups, so colors and group ids come back as lists.
        /// </summary>
        List<Color> GetColorsForPerson(long personID);
        List<PersonGroup> GetGroups(long personID, Color color);
        List<long> GetGroups(long personID);
        List<PersonGroup> GetAllGroups(bool countPersons = false);
        PersonGroup GetPersonGroup(long groupID);
        List<long> GetPersonsForGroup(long groupID);
        /// <summary>
        /// Returns a nullable Color, so callers must handle the case of no color.
        /// </summary>
        Color? ColorForGroup(long rootPersonID, PersonGroupType type);
        List<Color> ColorsForFourColorGroup(long rootPersonID);
        long CreateGroup(long personID, Color color);
        long CreateGroup(List<long> persons, Color color, long rootPerson, PersonGroupType type);
        /// <summary>
        /// Custom group: the color may be null and the group carries a name, matching the nullable
        /// color and name of UpdateCustomGroup.
        /// </summary>
        long CreateGroup(List<long> persons, Color? color, string name);
        /// <summary>
        /// Four-color group: four person lists, each with its own color, around one root person;
        /// UpdateFourColorGroup and GetGroupsForFourColor use the same four-list shape.
        /// </summary>
        long CreateGroup(List<long> group1, Color color1, List<long> group2, Color color2, List<long> group3, Color color3, List<long> group4, Color color4, long rootPerson);
        void DeleteGroup(long rootPersonID, PersonGroupType type);
        void DeleteGroup(long groupID, string deletionID);
        void DeleteAllGroups(string deletionID);
        void DeletePersonAllGroups(long personID);
        void DeleteGroupRecord(long id);
        void DeleteGroups(long rootPersonID, string deletionID);
        void RestoreAllGroups(string deletionID, bool clearCustomGroupDescriptions = false);
        List<long> RootPersonsInFourColorGroup(long personID);
        void AddPersonToGroup(long groupID, long personID, GroupType groupType);
        void AddPersonToGroup(long groupID, long personID);
        void DeletePersonFromAllGroups(long personID);
        void UpdateCustomGroup(long groupID, List<long> persons, Color? color, string name, string updateID);
        void UpdateCustomGroup(long groupID, Color? color, string name);
        void UpdateFourColorGroup(long personID, List<long> group1, List<long> group2, List<long> group3, List<long> group4, string deletionID);
        /// <summary>
        /// Returns nothing; the four lists passed in serve as the output.
        /// </summary>
        void GetGroupsForFourColor(long rootPerson, List<long> groupFFIDs, List<long> groupFMIDs, List<long> groupMFIDs, List<long> groupMMIDs);
        List<Tuple<long, long>> GetGroupsForPerson(long personID, PersonGroupType groupType);
        List<Tuple<long, long, long>> GetGroupsForPersonFourColors(long personID);
        void UpdateGroup(long group, List<long> persons, string deletionID);
        void RecalculateCustomGroups(List<long> deletedPersons, string deletionID);
        void CheckGroup(long groupId);
    }
}
