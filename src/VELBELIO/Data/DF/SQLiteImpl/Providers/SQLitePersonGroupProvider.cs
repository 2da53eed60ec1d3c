using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Coloured groups of people (the PersonGroup table, members in PersonGroupMember). Type is
    /// the PersonGroupType, Color the ARGB value. A four-colour group is a row whose Subgroup*ID
    /// name four groups of the same root, one per ancestry quarter, holding the members.
    /// Deleting under a deletion id only marks the rows, so RestoreAllGroups can bring them back;
    /// members that are no longer people are ignored.
    /// </summary>
    public class SQLitePersonGroupProvider : SQLiteDataObjectProvider, IPersonGroupProvider
    {
        /// <summary>Groups not deleted, as a condition on alias g.</summary>
        private const string Live = "NOT EXISTS (SELECT 1 FROM PersonGroupMember d WHERE d.GroupID = g.ID AND d.PersonID IS NULL)";

        /// <summary>Live members of group g, as a condition on alias m.</summary>
        private const string LiveMember = "m.GroupID = g.ID AND m.DeletionID IS NULL AND m.PersonID IN (SELECT ID FROM Person)";

        public SQLitePersonGroupProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.PersonGroup).Table)
        {
        }

        #region Reading

        public List<Color> GetColorsForPerson(long personID)
        {
            return QueryIds("SELECT DISTINCT g.Color FROM PersonGroup g JOIN PersonGroupMember m ON " + LiveMember + " WHERE m.PersonID = ? AND g.Color IS NOT NULL AND " + Live + " ORDER BY g.ID", personID)
                .Select(c => Color.FromArgb((int)c)).ToList();
        }

        public List<PersonGroup> GetGroups(long personID, Color color)
        {
            return GroupsWhere("g.Color = ? AND EXISTS (SELECT 1 FROM PersonGroupMember m WHERE " + LiveMember + " AND m.PersonID = ?)", false, false, color.ToArgb(), personID);
        }

        public List<long> GetGroups(long personID)
        {
            return QueryIds("SELECT DISTINCT g.ID FROM PersonGroup g JOIN PersonGroupMember m ON " + LiveMember + " WHERE m.PersonID = ? AND " + Live + " ORDER BY g.ID", personID).ToList();
        }

        public List<PersonGroup> GetAllGroups(bool countPersons)
        {
            return GroupsWhere(null, countPersons, true);
        }

        public PersonGroup GetPersonGroup(long groupID)
        {
            return GroupsWhere("g.ID = ?", true, false, groupID).FirstOrDefault();
        }

        /// <summary>The members of the group; of a four-colour group, the members of its quarters.</summary>
        public List<long> GetPersonsForGroup(long groupID)
        {
            return QueryIds("SELECT DISTINCT m.PersonID FROM PersonGroup g JOIN PersonGroupMember m ON " + LiveMember + " WHERE g.ID = ? OR g.ID IN " + Quarters + " ORDER BY m.PersonID",
                groupID, groupID, groupID, groupID, groupID).ToList();
        }

        /// <summary>The four quarter group ids of group ?, as a sub-select (four parameters).</summary>
        private const string Quarters =
            "(SELECT SubgroupFFID FROM PersonGroup WHERE ID = ? UNION SELECT SubgroupFMID FROM PersonGroup WHERE ID = ? " +
            "UNION SELECT SubgroupMFID FROM PersonGroup WHERE ID = ? UNION SELECT SubgroupMMID FROM PersonGroup WHERE ID = ?)";

        public Color? ColorForGroup(long rootPersonID, PersonGroupType type)
        {
            IList<long> colors = QueryIds("SELECT g.Color FROM PersonGroup g WHERE g.RootPersonID = ? AND g.Type = ? AND " + Live + " ORDER BY g.ID LIMIT 1", rootPersonID, (int)type);
            return colors.Count == 0 ? (Color?)null : Color.FromArgb((int)colors[0]);
        }

        /// <summary>The colours of the quarters (FF, FM, MF, MM) of the root person's four-colour group.</summary>
        public List<Color> ColorsForFourColorGroup(long rootPersonID)
        {
            long group = FourColorGroup(rootPersonID);
            if (group == 0)
            {
                return new List<Color>();
            }
            return QuarterIds(group).Select(id => QueryScalar("SELECT Color FROM PersonGroup WHERE ID = ?", id)).Where(c => c != null)
                .Select(c => Color.FromArgb((int)SQLiteValues.ToInt64(c))).ToList();
        }

        public List<long> RootPersonsInFourColorGroup(long personID)
        {
            return GetGroupsForPersonFourColors(personID).Select(t => t.Item3).Distinct().ToList();
        }

        public void GetGroupsForFourColor(long rootPerson, List<long> groupFFIDs, List<long> groupFMIDs, List<long> groupMFIDs, List<long> groupMMIDs)
        {
            foreach (long group in FourColorGroups(rootPerson))
            {
                long[] quarters = QuarterIds(group);
                groupFFIDs.Add(quarters[0]);
                groupFMIDs.Add(quarters[1]);
                groupMFIDs.Add(quarters[2]);
                groupMMIDs.Add(quarters[3]);
            }
        }

        /// <summary>(group id, root person) of the live groups of the type the person belongs to.</summary>
        public List<Tuple<long, long>> GetGroupsForPerson(long personID, PersonGroupType groupType)
        {
            return QueryRows("SELECT DISTINCT g.ID, IFNULL(g.RootPersonID, 0) FROM PersonGroup g JOIN PersonGroupMember m ON " + LiveMember + " WHERE m.PersonID = ? AND g.Type = ? AND " + Live + " ORDER BY g.ID",
                    personID, (int)groupType)
                .Select(r => Tuple.Create(SQLiteValues.ToInt64(r[0]), SQLiteValues.ToInt64(r[1]))).ToList();
        }

        /// <summary>(four-colour group, quarter group, root person) of every quarter the person belongs to.</summary>
        public List<Tuple<long, long, long>> GetGroupsForPersonFourColors(long personID)
        {
            return QueryRows(
                    "SELECT DISTINCT g.ID, q.ID, IFNULL(g.RootPersonID, 0) FROM PersonGroup g JOIN PersonGroup q ON q.ID IN (g.SubgroupFFID, g.SubgroupFMID, g.SubgroupMFID, g.SubgroupMMID) " +
                    "JOIN PersonGroupMember m ON m.GroupID = q.ID AND m.DeletionID IS NULL WHERE m.PersonID = ? AND " + Live + " ORDER BY g.ID, q.ID", personID)
                .Select(r => Tuple.Create(SQLiteValues.ToInt64(r[0]), SQLiteValues.ToInt64(r[1]), SQLiteValues.ToInt64(r[2]))).ToList();
        }

        /// <summary>The live groups matching the condition on alias g; withoutQuarters leaves out the quarters of four-colour groups.</summary>
        private List<PersonGroup> GroupsWhere(string condition, bool countPersons, bool withoutQuarters, params object[] parameters)
        {
            var groups = new List<PersonGroup>();
            string where = Live + (!withoutQuarters ? string.Empty : " AND NOT EXISTS (SELECT 1 FROM PersonGroup f WHERE g.ID IN (f.SubgroupFFID, f.SubgroupFMID, f.SubgroupMFID, f.SubgroupMMID))");
            foreach (object[] row in QueryRows("SELECT g.ID, g.Name, g.Type, g.Color, g.RootPersonID FROM PersonGroup g WHERE " + where + (condition == null ? string.Empty : " AND " + condition) + " ORDER BY g.ID", parameters))
            {
                long id = SQLiteValues.ToInt64(row[0]);
                groups.Add(new PersonGroup
                {
                    GroupID = id,
                    Name = row[1] as string,
                    Type = (DynamicFilterType)(row[2] == null ? 0 : SQLiteValues.ToInt64(row[2])),
                    groupColor = row[3] == null ? Color.Empty : Color.FromArgb((int)SQLiteValues.ToInt64(row[3])),
                    RootPersonID = row[4] == null ? 0 : SQLiteValues.ToInt64(row[4]),
                    PersonsCount = countPersons ? GetPersonsForGroup(id).Count : 0,
                    ColorIndex = -1
                });
            }
            return groups;
        }

        /// <summary>The live four-colour groups of the root person, by id.</summary>
        private IList<long> FourColorGroups(long rootPersonID)
        {
            return QueryIds("SELECT g.ID FROM PersonGroup g WHERE g.RootPersonID = ? AND g.Type = ? AND IFNULL(g.SubgroupFFID, 0) <> 0 AND " + Live + " ORDER BY g.ID",
                rootPersonID, (int)PersonGroupType.FourColors);
        }

        /// <summary>The newest live four-colour group of the root person; 0 when there is none.</summary>
        private long FourColorGroup(long rootPersonID)
        {
            IList<long> ids = FourColorGroups(rootPersonID);
            return ids.Count == 0 ? 0 : ids[ids.Count - 1];
        }

        private long[] QuarterIds(long group)
        {
            object[] row = QueryRows("SELECT IFNULL(SubgroupFFID, 0), IFNULL(SubgroupFMID, 0), IFNULL(SubgroupMFID, 0), IFNULL(SubgroupMMID, 0) FROM PersonGroup WHERE ID = ?", group)[0];
            return row.Select(SQLiteValues.ToInt64).ToArray();
        }

        #endregion

        #region Creating and changing

        /// <summary>A group of the one person, rooted at them (type Current).</summary>
        public long CreateGroup(long personID, Color color)
        {
            return CreateGroup(new List<long> { personID }, color, personID, PersonGroupType.Current);
        }

        public long CreateGroup(List<long> persons, Color color, long rootPerson, PersonGroupType type)
        {
            return Write(() => NewGroup(persons, color, null, rootPerson, type, GroupType.FourColors));
        }

        /// <summary>A custom group with a name and an optional colour.</summary>
        public long CreateGroup(List<long> persons, Color? color, string name)
        {
            return Write(() => NewGroup(persons, color, name, null, PersonGroupType.Custom, GroupType.FourColors));
        }

        /// <summary>The four-colour group of the root: a quarter group per list (FF, FM, MF, MM) with its colour; returns the group naming them.</summary>
        public long CreateGroup(List<long> group1, Color color1, List<long> group2, Color color2, List<long> group3, Color color3, List<long> group4, Color color4, long rootPerson)
        {
            return Write(() =>
            {
                long ff = NewGroup(group1, color1, null, rootPerson, PersonGroupType.FourColors, GroupType.FourColors_FF);
                long fm = NewGroup(group2, color2, null, rootPerson, PersonGroupType.FourColors, GroupType.FourColors_FM);
                long mf = NewGroup(group3, color3, null, rootPerson, PersonGroupType.FourColors, GroupType.FourColors_MF);
                long mm = NewGroup(group4, color4, null, rootPerson, PersonGroupType.FourColors, GroupType.FourColors_MM);
                return InsertRow(new Dictionary<string, object>
                {
                    { "Name", string.Empty }, { "Type", (int)PersonGroupType.FourColors }, { "RootPersonID", rootPerson },
                    { "SubgroupFFID", ff }, { "SubgroupFMID", fm }, { "SubgroupMFID", mf }, { "SubgroupMMID", mm }, { "UID", string.Empty }
                }).RowId;
            });
        }

        private long NewGroup(IEnumerable<long> persons, Color? color, string name, long? rootPerson, PersonGroupType type, GroupType quarter)
        {
            long id = InsertRow(new Dictionary<string, object>
            {
                { "Name", name ?? string.Empty }, { "Type", (int)type }, { "Color", color?.ToArgb() }, { "RootPersonID", rootPerson }, { "UID", string.Empty }
            }).RowId;
            AddMembers(id, persons, quarter);
            return id;
        }

        private void AddMembers(long groupId, IEnumerable<long> persons, GroupType quarter)
        {
            foreach (long person in (persons ?? Enumerable.Empty<long>()).Distinct())
            {
                Execute("INSERT INTO PersonGroupMember (GroupID, PersonID, GroupType) VALUES (?, ?, ?)", groupId, person, (int)quarter);
            }
        }

        /// <summary>Adds the person to the group; to a four-colour group, to the quarter named by groupType.</summary>
        public void AddPersonToGroup(long groupID, long personID, GroupType groupType)
        {
            long target = groupID;
            if (groupType != GroupType.FourColors)
            {
                long[] quarters = QuarterIds(groupID);
                if (quarters[0] != 0)
                {
                    target = quarters[(int)groupType - 1];
                }
            }
            if (QueryScalar("SELECT 1 FROM PersonGroupMember WHERE GroupID = ? AND PersonID = ? AND DeletionID IS NULL", target, personID) == null)
            {
                AddMembers(target, new[] { personID }, groupType);
            }
        }

        public void AddPersonToGroup(long groupID, long personID)
        {
            AddPersonToGroup(groupID, personID, GroupType.FourColors);
        }

        public void UpdateCustomGroup(long groupID, List<long> persons, Color? color, string name, string updateID)
        {
            Write(() =>
            {
                UpdateGroup(groupID, persons, updateID);
                UpdateCustomGroup(groupID, color, name);
                return 0;
            });
        }

        public void UpdateCustomGroup(long groupID, Color? color, string name)
        {
            Execute("UPDATE PersonGroup SET Color = ?, Name = ? WHERE ID = ?", color?.ToArgb(), name ?? string.Empty, groupID);
        }

        /// <summary>Replaces the members of the root's four-colour quarters; the old ones are deleted under deletionID.</summary>
        public void UpdateFourColorGroup(long personID, List<long> group1, List<long> group2, List<long> group3, List<long> group4, string deletionID)
        {
            long group = FourColorGroup(personID);
            if (group == 0)
            {
                return;
            }
            long[] quarters = QuarterIds(group);
            Write(() =>
            {
                List<long>[] lists = { group1, group2, group3, group4 };
                for (int i = 0; i < 4; i++)
                {
                    DeleteMembers("GroupID = ?", deletionID, quarters[i]);
                    AddMembers(quarters[i], lists[i], (GroupType)(i + 1));
                }
                return 0;
            });
        }

        /// <summary>Replaces the members of the group; the old ones are deleted under deletionID.</summary>
        public void UpdateGroup(long group, List<long> persons, string deletionID)
        {
            Write(() =>
            {
                DeleteMembers("GroupID = ?", deletionID, group);
                AddMembers(group, persons, GroupType.FourColors);
                return 0;
            });
        }

        #endregion

        #region Deleting

        public void DeleteGroup(long rootPersonID, PersonGroupType type)
        {
            foreach (long group in QueryIds("SELECT ID FROM PersonGroup WHERE RootPersonID = ? AND Type = ?", rootPersonID, (int)type))
            {
                DeleteGroupRecord(group);
            }
        }

        /// <summary>Deletes the group and its quarters: under the deletion id (to be restored), or for good without one.</summary>
        public void DeleteGroup(long groupID, string deletionID)
        {
            if (string.IsNullOrEmpty(deletionID))
            {
                DeleteGroupRecord(groupID);
                return;
            }
            Write(() =>
            {
                foreach (long group in new[] { groupID }.Concat(QuarterIds(groupID)).Where(id => id != 0))
                {
                    if (QueryScalar("SELECT 1 FROM PersonGroupMember WHERE GroupID = ? AND PersonID IS NULL", group) == null)
                    {
                        Execute("INSERT INTO PersonGroupMember (GroupID, PersonID, GroupType, DeletionID) VALUES (?, NULL, ?, ?)", group, 0, deletionID);
                    }
                }
                return 0;
            });
        }

        public void DeleteAllGroups(string deletionID)
        {
            foreach (PersonGroup group in GetAllGroups(false))
            {
                DeleteGroup(group.GroupID, deletionID);
            }
        }

        /// <summary>Deletes for good every group rooted at the person.</summary>
        public void DeletePersonAllGroups(long personID)
        {
            foreach (long group in QueryIds("SELECT ID FROM PersonGroup WHERE RootPersonID = ?", personID))
            {
                DeleteGroupRecord(group);
            }
        }

        /// <summary>Deletes the group row, its quarters and their members for good.</summary>
        public void DeleteGroupRecord(long id)
        {
            Write(() =>
            {
                List<long> groups = new[] { id }.Concat(QueryRows("SELECT 1 FROM PersonGroup WHERE ID = ?", id).Count == 0 ? new long[0] : QuarterIds(id)).Where(g => g != 0).ToList();
                foreach (long group in groups)
                {
                    Execute("DELETE FROM PersonGroupMember WHERE GroupID = ?", group);
                    Execute("DELETE FROM PersonGroup WHERE ID = ?", group);
                }
                return 0;
            });
        }

        public void DeleteGroups(long rootPersonID, string deletionID)
        {
            foreach (long group in QueryIds("SELECT g.ID FROM PersonGroup g WHERE g.RootPersonID = ? AND " + Live, rootPersonID))
            {
                DeleteGroup(group, deletionID);
            }
        }

        public void DeletePersonFromAllGroups(long personID)
        {
            Execute("DELETE FROM PersonGroupMember WHERE PersonID = ?", personID);
        }

        /// <summary>Brings back the groups and members deleted under the id; clearCustomGroupDescriptions empties the names of the custom groups restored.</summary>
        public void RestoreAllGroups(string deletionID, bool clearCustomGroupDescriptions)
        {
            Write(() =>
            {
                if (clearCustomGroupDescriptions)
                {
                    Execute("UPDATE PersonGroup SET Name = ? WHERE Type = ? AND ID IN (SELECT GroupID FROM PersonGroupMember WHERE DeletionID = ?)", string.Empty, (int)PersonGroupType.Custom, deletionID);
                }
                Execute("DELETE FROM PersonGroupMember WHERE PersonID IS NULL AND DeletionID = ?", deletionID);
                Execute("UPDATE PersonGroupMember SET DeletionID = NULL WHERE DeletionID = ?", deletionID);
                return 0;
            });
        }

        /// <summary>Takes the deleted people out of the custom groups under the deletion id and deletes the custom groups left empty.</summary>
        public void RecalculateCustomGroups(List<long> deletedPersons, string deletionID)
        {
            Write(() =>
            {
                DeleteMembers("PersonID IN (SELECT value FROM json_each(?)) AND GroupID IN (SELECT ID FROM PersonGroup WHERE Type = ?)", deletionID,
                    IdList(deletedPersons), (int)PersonGroupType.Custom);
                foreach (long group in QueryIds("SELECT g.ID FROM PersonGroup g WHERE g.Type = ? AND " + Live + " AND NOT EXISTS (SELECT 1 FROM PersonGroupMember m WHERE m.GroupID = g.ID AND m.DeletionID IS NULL)",
                    (int)PersonGroupType.Custom))
                {
                    DeleteGroup(group, deletionID);
                }
                return 0;
            });
        }

        /// <summary>Deletes the group for good when it (with its quarters) has no member left.</summary>
        public void CheckGroup(long groupId)
        {
            if (GetPersonsForGroup(groupId).Count == 0)
            {
                DeleteGroupRecord(groupId);
            }
        }

        /// <summary>Members matching the condition: marked with the deletion id, or removed for good without one.</summary>
        private void DeleteMembers(string condition, string deletionID, params object[] parameters)
        {
            if (string.IsNullOrEmpty(deletionID))
            {
                Execute("DELETE FROM PersonGroupMember WHERE PersonID IS NOT NULL AND " + condition, parameters);
                return;
            }
            Execute("UPDATE PersonGroupMember SET DeletionID = ? WHERE PersonID IS NOT NULL AND DeletionID IS NULL AND " + condition, new object[] { deletionID }.Concat(parameters).ToArray());
        }

        #endregion

        /// <summary>Runs the writes in one transaction.</summary>
        private long Write(Func<long> writes)
        {
            using (IDQTransaction transaction = Storage.BeginTransaction(false, null))
            {
                long result = writes();
                transaction.Commit();
                return result;
            }
        }
    }
}
