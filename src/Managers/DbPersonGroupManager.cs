/*
 * Manages person groups. The DbDataManager base handles generic record inserts through
 * DataProvider and MetaData, and CreateDbDataObject wraps raw objects as NextDbPersonGroup. Every
 * group-specific operation is passed unchanged to IPersonGroupProvider. The overloads cover
 * several kinds of group: single-colour groups for a person, custom groups with an optional colour
 * and name, groups rooted at a person and keyed by PersonGroupType, and four-colour groups built
 * from four person lists. Several delete and update calls carry a deletion or update ID string,
 * the same kind of value RestoreAllGroups accepts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbPersonGroupManager : DbDataManager, IDbPersonGroupManager
    {
        private IPersonGroupProvider _personGroupProvider;

        #region DbDataManager Members

        /// <summary>
        /// Private, so group calls made by outside code go through the public members below and not
        /// to the provider directly.
        /// </summary>
        private IPersonGroupProvider PersonGroupProvider
        {
            get { return _personGroupProvider; }
        }

        public DbPersonGroupManager(IVelbelioDatabaseNext nextDB, IPersonGroupProvider personGroupProvider) : base(nextDB)
        {
            _personGroupProvider = personGroupProvider;
        }

        /// <summary>
        /// The base class reads this provider for its generic record operations, so both paths
        /// share one provider instance.
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            get { return PersonGroupProvider; }
        }

        protected override DB.IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.PersonGroup; }
        }

        /// <summary>
        /// The base insert result is cast, which assumes CreateDbDataObject produced a
        /// NextDbPersonGroup that implements IDbPersonGroup.
        /// </summary>
        public IDbPersonGroup InsertObject(object[] data)
        {
            return (IDbPersonGroup)InsertDataObject(data);
        }

        /// <summary>
        /// Each raw provider object is wrapped together with this manager, so the wrapper can call
        /// back into it.
        /// </summary>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbPersonGroup CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbPersonGroup(ido, this);
        }

        #endregion
        #region IDbGroupManager Members

        public List<Color> GetColorsForPerson(long personID)
        {
            return PersonGroupProvider.GetColorsForPerson(personID);
        }

        /// <summary>
        /// Two overloads share this name: this one returns full group objects for a person and
        /// colour, while the next returns only group IDs for the person.
        /// </summary>
        public List<PersonGroup> GetGroups(long personID, Color color)
        {
            return PersonGroupProvider.GetGroups(personID, color);
        }

        public List<long> GetGroups(long personID)
        {
            return PersonGroupProvider.GetGroups(personID);
        }

        /// <summary>
        /// Person counts are requested only when countPersons is true, which it is not by default.
        /// </summary>
        public List<PersonGroup> GetAllGroups(bool countPersons = false)
        {
            return PersonGroupProvider.GetAllGroups(countPersons);
        }

        public PersonGroup GetPersonGroup(long groupID)
        {
            return PersonGroupProvider.GetPersonGroup(groupID);
        }

        public List<long> GetPersonsForGroup(long groupID)
        {
            return PersonGroupProvider.GetPersonsForGroup(groupID);
        }

        /// <summary>
        /// The nullable return carries the provider's result unchanged, including null.
        /// </summary>
        public Color? ColorForGroup(long rootPersonID, PersonGroupType type)
        {
            return PersonGroupProvider.ColorForGroup(rootPersonID, type);
        }

        public List<Color> ColorsForFourColorGroup(long rootPersonID)
        {
            return PersonGroupProvider.ColorsForFourColorGroup(rootPersonID);
        }

        public long CreateGroup(long personID, Color color)
        {
            return PersonGroupProvider.CreateGroup(personID, color);
        }

        /// <summary>
        /// Creates a group rooted at rootPerson and tagged with type; DeleteGroup(rootPersonID,
        /// type) takes the same pair.
        /// </summary>
        public long CreateGroup(List<long> persons, Color color, long rootPerson, PersonGroupType type)
        {
            return PersonGroupProvider.CreateGroup(persons, color, rootPerson, type);
        }

        /// <summary>
        /// Unlike the other overloads, the colour here may be null and a name is given, matching
        /// UpdateCustomGroup's parameters.
        /// </summary>
        public long CreateGroup(List<long> persons, Color? color, string name)
        {
            return PersonGroupProvider.CreateGroup(persons, color, name);
        }

        /// <summary>
        /// The four lists are paired with the four colours by position: group1 with color1, and so
        /// on through group4 with color4.
        /// </summary>
        public long CreateGroup(List<long> group1, Color color1, List<long> group2, Color color2, List<long> group3, Color color3, List<long> group4, Color color4, long rootPerson)
        {
            return PersonGroupProvider.CreateGroup(group1, color1, group2, color2, group3, color3, group4, color4, rootPerson);
        }

        public void DeleteGroup(long rootPersonID, PersonGroupType type)
        {
            PersonGroupProvider.DeleteGroup(rootPersonID, type);
        }

        /// <summary>
        /// This overload selects the group by its ID and passes a deletion ID; the one above
        /// selects by root person and type.
        /// </summary>
        public void DeleteGroup(long groupID, string deletionID)
        {
            PersonGroupProvider.DeleteGroup(groupID, deletionID);
        }

        public void DeleteAllGroups(string deletionID)
        {
            PersonGroupProvider.DeleteAllGroups(deletionID);
        }

        public void DeletePersonAllGroups(long personID)
        {
            PersonGroupProvider.DeletePersonAllGroups(personID);
        }

        public void DeleteGroupRecord(long id)
        {
            PersonGroupProvider.DeleteGroupRecord(id);
        }

        public void DeleteGroups(long rootPersonID, string deletionID)
        {
            PersonGroupProvider.DeleteGroups(rootPersonID, deletionID);
        }

        /// <summary>
        /// Custom group descriptions are left alone unless clearCustomGroupDescriptions is true.
        /// </summary>
        public void RestoreAllGroups(string deletionID, bool clearCustomGroupDescriptions = false)
        {
            PersonGroupProvider.RestoreAllGroups(deletionID, clearCustomGroupDescriptions);
        }

        public List<long> RootPersonsInFourColorGroup(long personID)
        {
            return PersonGroupProvider.RootPersonsInFourColorGroup(personID);
        }

        /// <summary>
        /// The two overloads differ only in whether a GroupType is passed on to the provider.
        /// </summary>
        public void AddPersonToGroup(long groupID, long personID, GroupType groupType)
        {
            PersonGroupProvider.AddPersonToGroup(groupID, personID, groupType);
        }

        public void AddPersonToGroup(long groupID, long personID)
        {
            PersonGroupProvider.AddPersonToGroup(groupID, personID);
        }

        public void DeletePersonFromAllGroups(long personID)
        {
            PersonGroupProvider.DeletePersonFromAllGroups(personID);
        }

        public void UpdateCustomGroup(long groupID, List<long> persons, Color? color, string name, string updateID)
        {
            PersonGroupProvider.UpdateCustomGroup(groupID, persons, color, name, updateID);
        }

        public void UpdateCustomGroup(long groupID, Color? color, string name)
        {
            PersonGroupProvider.UpdateCustomGroup(groupID, color, name);
        }

        /// <summary>
        /// Takes four person lists positionally, like the four-colour CreateGroup, plus a deletion
        /// ID.
        /// </summary>
        public void UpdateFourColorGroup(long personID, List<long> group1, List<long> group2, List<long> group3, List<long> group4, string deletionID)
        {
            PersonGroupProvider.UpdateFourColorGroup(personID, group1, group2, group3, group4, deletionID);
        }

        /// <summary>
        /// Returns nothing: the caller supplies the four lists, and any results come back through
        /// them.
        /// </summary>
        public void GetGroupsForFourColor(long rootPerson, List<long> groupFFIDs, List<long> groupFMIDs, List<long> groupMFIDs, List<long> groupMMIDs)
        {
            PersonGroupProvider.GetGroupsForFourColor(rootPerson, groupFFIDs, groupFMIDs, groupMFIDs, groupMMIDs);
        }

        public List<Tuple<long, long>> GetGroupsForPerson(long personID, PersonGroupType groupType)
        {
            return PersonGroupProvider.GetGroupsForPerson(personID, groupType);
        }

        public List<Tuple<long, long, long>> GetGroupsForPersonFourColors(long personID)
        {
            return PersonGroupProvider.GetGroupsForPersonFourColors(personID);
        }

        public void UpdateGroup(long group, List<long> persons, string deletionID)
        {
            PersonGroupProvider.UpdateGroup(group, persons, deletionID);
        }

        /// <summary>
        /// Passes the list of deleted persons together with a deletion ID.
        /// </summary>
        public void RecalculateCustomGroups(List<long> deletedPersons, string deletionID)
        {
            PersonGroupProvider.RecalculateCustomGroups(deletedPersons, deletionID);
        }

        public void CheckGroup(long groupId)
        {
            PersonGroupProvider.CheckGroup(groupId);
        }

        #endregion
    }
}
