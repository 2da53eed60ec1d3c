/*
 * Manages contact records that carry an invitation source, status, type and a link to a
 * contact-detail row. CreateContact stores enum arguments as ints and links the contact to a
 * detail row by its id. Nearly every public method calls Commit on the provider first. It then
 * either delegates to a provider query or loads records and removes them through the base class.
 * Several operations that change rows directly through the provider end with ClearCache, so
 * objects cached by the base class do not outlive their rows. Each contact object it creates
 * receives the database's contact-detail manager, just as the detail manager hands its objects
 * this one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Managers.Data;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbContactManager : DbDataManager, IDbContactManager
    {
        #region Overrides of DbDataManager

        public DbContactManager(IVelbelioDatabaseNext nextDB, IContactProvider contactsProvider)
            : base(nextDB)
        {
            _contactsProvider = contactsProvider;
            OnProviderSetup(_contactsProvider);
        }

        protected override IDataObjectProvider DataProvider => _contactsProvider;
        protected override IDbDataObjectMetaData MetaData => NextDbUtil.Contact;

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }
        #endregion

        #region Implementation of IDbContactManager

        private NextDbContact CreateDbDataObjectImpl(IDataObject ido)
        {
            // The detail manager is fetched from NextDB each time an object is created, not stored
            // when the manager is constructed.
            return new NextDbContact(ido, this, NextDB.DbContactDetailManager);
        }

        public IDbContact CreateContact(string invitationSource, InvitationSourcesType type, InvitationStatus status,
            bool hidden, string authorId, IDbContactDetail contactDetail = null, DateTime? acceptedModifyDate = null,
            DateTime? docViewedDate = null)
        {
            // Enums are stored as their int values. ContactDetailID is null when no detail is
            // given.
            var initialValues = new Dictionary<string, object>
            {
                ["InvitationSource"] = invitationSource,
                ["InvitationSourceType"] = (int) type,
                ["Status"] = (int) status,
                ["Hidden"] = hidden,
                ["AuthorID"] = authorId,
                ["ContactDetailID"] = contactDetail?.ID,
                ["AcceptedModifyDate"] = acceptedModifyDate,
                ["DocViewedDate"] = docViewedDate
            };

            return InsertNewDataObject<IDbContact>(initialValues);
        }

        public bool HasAnyRecords()
        {
            _contactsProvider.Commit();
            // The count is read only after the commit, so records inserted but not yet committed
            // are included.
            return ObjectsCount > 0;
        }
        
        public void DeleteDataFromTable()
        {
            _contactsProvider.Commit();
            _contactsProvider.DeleteData(string.Empty, null);
            // The rows were deleted through the provider rather than the base class, so the cache
            // is cleared to drop objects that no longer exist.
            ClearCache();
        }

        public void StopSharingAll()
        {
            _contactsProvider.Commit();
            _contactsProvider.StopSharingAll();
            ClearCache();
        }

        public void StopSharingForEmail(string email)
        {
            _contactsProvider.Commit();
            _contactsProvider.StopSharingForEmail(email);
            ClearCache();
        }

        public void SetInvitedStatusForEmails(IEnumerable<string> invitationSources, InvitationStatus status)
        {
            _contactsProvider.Commit();
            // The third argument is AcceptedInvitationStatus.Active only when the new status is
            // Sent; for any other status it is null.
            _contactsProvider.SetInvitedStatusForEmails(invitationSources, (int)status,
                status == InvitationStatus.Sent ? (int?)AcceptedInvitationStatus.Active : null);
            foreach (var invitationSource in invitationSources)
            {
                // For each source, removes the contacts whose InvitationSource is the empty string
                // and whose ContactDetailID is the one of that source's contact.
                var ids = GetIdOfObjectsByFilter("InvitationSource = ? AND ContactDetailID = (SELECT ContactDetailID FROM Contact WHERE IFNULL(InvitationSource, '') = ?)",string.Empty, invitationSource);
                foreach (var id in ids)
                {
                    var dbRecord = GetDataObject(id);
                    // Ids whose object cannot be loaded are skipped instead of passed to
                    // RemoveDataObject.
                    if (dbRecord != null) 
                        RemoveDataObject(dbRecord);
                }
            }
            // Cleared once after every source is handled, covering both the provider update and
            // the removals above.
            ClearCache();
        }

        public IEnumerable<(string InvitationSource, InvitationStatus Status)> GetInvitationSources(
            InvitationSourcesType? invitationSourcesType = InvitationSourcesType.None)
        {
            _contactsProvider.Commit();
            // Raw status values outside 0 to 3 are mapped to 0; for example, 5 becomes 0, while 2
            // stays 2. The source string is passed through unchanged.
            return _contactsProvider.GetInvitationSources((int?)invitationSourcesType)
                .Select(x=>(x.Item1, (InvitationStatus) ((x.Item2 >= 0 && x.Item2<=3) ? x.Item2 : 0) ));
        }

        public void RemoveHiddenNotInvitedGuests()
        {
            try
            {
                _contactsProvider.Commit();
                // First pass removes hidden contacts whose Status is 0.
                var ids = GetIdOfObjectsByFilter("Hidden = ? AND Status = ?", true, 0);
                foreach (var id in ids)
                {
                    var dbRecord = GetDataObject(id);
                    if (dbRecord != null)
                        RemoveDataObject(dbRecord);
                }

                // Second pass removes Guest-type contacts whose detail's GuestID appears in no
                // None or Invitee contact's detail; detail rows with a null GuestID are excluded
                // from that comparison set.
                var ids2 = GetIdOfObjectsByFilter(
                    "InvitationSourceType = ? AND (SELECT cd.GuestID FROM ContactDetail cd WHERE cd.ID = ContactDetailID LIMIT 1) NOT IN " +
                    "(SELECT DISTINCT cd2.GuestID FROM Contact c2 JOIN ContactDetail cd2 ON c2.ContactDetailID = cd2.ID WHERE (c2.InvitationSourceType = ? OR c2.InvitationSourceType = ?) AND cd2.GuestID IS NOT NULL)",
                    (int) InvitationSourcesType.Guest, (int) InvitationSourcesType.None,
                    (int) InvitationSourcesType.Invitee);
                foreach (var id in ids2)
                {
                    var dbRecord = GetDataObject(id);
                    if (dbRecord != null )
                        RemoveDataObject(dbRecord);
                }
            }
            catch (DataIsNotAvailableException ex)
            {
                // Only DataIsNotAvailableException is caught here; any other exception propagates
                // to the caller.
                HandleException(ex);
            }
        }

        #endregion


        public IEnumerable<long> GetPersonIDs()
        {
            _contactsProvider.Commit();
            return _contactsProvider.GetPersonIDs();
        }


        public ICollection<string> GetInvitationSourcesByGroupAndStatus(string guestId, InvitationStatus? status, InvitationSourcesType? sourceType = InvitationSourcesType.None)
        {
            _contactsProvider.Commit();
            // Nullable enums are cast to int?, so a null status or source type is passed on as
            // null.
            return _contactsProvider.GetInvitationSourcesByGroupAndStatus(guestId, (int?)status, (int?)sourceType);
        }

        public long InvitedGuestCount()
        {
            _contactsProvider.Commit();
            return _contactsProvider.InvitedGuestCount();
        }

        public long InvitationNotSentCount()
        {
            _contactsProvider.Commit();
            return _contactsProvider.InvitationNotSentCount();
        }

        public Dictionary<string, (long, string)> GetGuestsGroupsDict()
        {
            _contactsProvider.Commit();
            return _contactsProvider.GetGuestsGroupsDict();
        }

        public bool ContainsInvitationSource(string source)
        {
            _contactsProvider.Commit();
            return _contactsProvider.ContainsInvitationSource(source);
        }

        public IDbContact GetByInvitationSource(string source)
        {
            _contactsProvider.Commit();
            // Goes through the base class, so the result is a wrapped IDbContact rather than a raw
            // provider object.
            return GetObjectByFilter<IDbContact>("InvitationSource = ?", source);
        }

        public void RemoveInvitationSourcesForDetailRecord(long contactDetailRecordId, InvitationSourcesType invitationSourcesType)
        {
            _contactsProvider.Commit();
            _contactsProvider.DeleteData("ContactDetailID = ? AND InvitationSourceType = ?", contactDetailRecordId, invitationSourcesType);
        }

        public void CommitChangesNow()
        {
            _contactsProvider.Commit();
        }
        public ICollection<string> GetHiddenInvitedGuestsSources(InvitationSourcesType? invitationSourcesType = InvitationSourcesType.None)
        {
            _contactsProvider.Commit();
            return _contactsProvider.GetHiddenInvitedGuestsSources((int?)invitationSourcesType);
        }

        public IEnumerable<IDbContact> GetContactsByContactDetailId(long contactDetailRecordId)
        {
            _contactsProvider.Commit();
            // Wrappers are created lazily when the caller enumerates the result.
            return _contactsProvider.GetObjectsByFilter("ContactDetailID=?", contactDetailRecordId)
                .Select(CreateDbDataObjectImpl);
        }



        private readonly IContactProvider _contactsProvider;
    }
}
