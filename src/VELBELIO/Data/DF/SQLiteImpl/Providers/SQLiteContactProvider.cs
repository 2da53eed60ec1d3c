using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Data;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Contacts the tree is shared with (the Contact table).</summary>
    public class SQLiteContactProvider : SQLiteDataObjectProvider, IContactProvider
    {
        public SQLiteContactProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Contact).Table)
        {
        }

        private const string SourceTypeFilter = "(? IS NULL OR Contact.InvitationSourceType = ?)";

        /// <summary>Deletes the rows matching the filter (all when it is empty).</summary>
        public void DeleteData(string filter, params object[] parameters)
        {
            Execute("DELETE FROM Contact" + Where(filter), parameters);
        }

        /// <summary>Every contact falls back to NotInvited and loses its acceptance.</summary>
        public void StopSharingAll()
        {
            Execute("UPDATE Contact SET Status = ?, AcceptedModifyDate = NULL", (int)InvitationStatus.NotInvited);
        }

        /// <summary>The contacts of the e-mail (without case) fall back to NotInvited and lose their acceptance.</summary>
        public void StopSharingForEmail(string email)
        {
            Execute("UPDATE Contact SET Status = ?, AcceptedModifyDate = NULL WHERE InvitationSource = ? COLLATE NOCASE", (int)InvitationStatus.NotInvited, email);
        }

        /// <summary>Sets the status of the contacts of the sources; with an accepted status, the acceptance is stamped now.</summary>
        public void SetInvitedStatusForEmails(IEnumerable<string> invitationSources, int status, int? acceptedStatus)
        {
            foreach (string source in invitationSources ?? Enumerable.Empty<string>())
            {
                if (acceptedStatus.HasValue)
                {
                    Execute("UPDATE Contact SET Status = ?, AcceptedModifyDate = ? WHERE InvitationSource = ?", status, DateTime.UtcNow, source);
                }
                else
                {
                    Execute("UPDATE Contact SET Status = ? WHERE InvitationSource = ?", status, source);
                }
            }
        }

        /// <summary>(InvitationSource, Status) of the contacts of one source type (all when null).</summary>
        public IEnumerable<(string, int)> GetInvitationSources(int? invitationSourcesType)
        {
            return QueryRows("SELECT InvitationSource, Status FROM Contact WHERE " + SourceTypeFilter + " ORDER BY ID", invitationSourcesType, invitationSourcesType)
                .Select(row => (row[0] as string, (int)SQLiteValues.ToInt64(row[1]))).ToList();
        }

        /// <summary>Sources of the contacts whose detail has the guest id, with the status and source type when given.</summary>
        public ICollection<string> GetInvitationSourcesByGroupAndStatus(string guestId, int? status, int? invitationSourcesType)
        {
            return Sources("JOIN ContactDetail ON ContactDetail.ID = Contact.ContactDetailID WHERE ContactDetail.GuestID = ? AND (? IS NULL OR Contact.Status = ?) AND " + SourceTypeFilter,
                guestId, status, status, invitationSourcesType, invitationSourcesType);
        }

        /// <summary>Sources of the hidden contacts that have been invited in any way (not NotInvited).</summary>
        public ICollection<string> GetHiddenInvitedGuestsSources(int? invitationSourcesType)
        {
            return Sources("WHERE Contact.Hidden <> 0 AND Contact.Status <> ? AND " + SourceTypeFilter, (int)InvitationStatus.NotInvited, invitationSourcesType, invitationSourcesType);
        }

        /// <summary>The people of the tree the contacts' details are matched to.</summary>
        public IEnumerable<long> GetPersonIDs()
        {
            return QueryIds("SELECT DISTINCT ContactDetail.PersonID FROM Contact JOIN ContactDetail ON ContactDetail.ID = Contact.ContactDetailID " +
                "WHERE IFNULL(ContactDetail.PersonID, 0) <> 0 ORDER BY ContactDetail.PersonID");
        }

        /// <summary>Guest contacts whose invitation went out (Invited or Sent).</summary>
        public long InvitedGuestCount()
        {
            return GetNumberOfObjectsByFilter("InvitationSourceType = ? AND Status IN (?, ?)", (int)InvitationSourcesType.Guest, (int)InvitationStatus.Invited, (int)InvitationStatus.Sent);
        }

        /// <summary>Contacts whose invitation waits to be sent (Pending).</summary>
        public long InvitationNotSentCount()
        {
            return GetNumberOfObjectsByFilter("Status = ?", (int)InvitationStatus.Pending);
        }

        /// <summary>(id of the group's first detail, its name) keyed by the guest id that groups the details of the contacts.</summary>
        public Dictionary<string, (long, string)> GetGuestsGroupsDict()
        {
            var groups = new Dictionary<string, (long, string)>();
            foreach (object[] row in QueryRows("SELECT ContactDetail.GuestID, ContactDetail.ID, TRIM(IFNULL(ContactDetail.GivenName, '') || ' ' || IFNULL(ContactDetail.FamilyName, '')) " +
                "FROM Contact JOIN ContactDetail ON ContactDetail.ID = Contact.ContactDetailID WHERE IFNULL(ContactDetail.GuestID, '') <> '' ORDER BY ContactDetail.ID"))
            {
                string guestId = (string)row[0];
                if (!groups.ContainsKey(guestId))
                {
                    groups.Add(guestId, (SQLiteValues.ToInt64(row[1]), (string)row[2]));
                }
            }
            return groups;
        }

        public bool ContainsInvitationSource(string invitationSource)
        {
            return QueryScalar("SELECT 1 FROM Contact WHERE InvitationSource = ? COLLATE NOCASE LIMIT 1", invitationSource) != null;
        }

        private ICollection<string> Sources(string fromJoinAndWhere, params object[] parameters)
        {
            return QueryRows("SELECT DISTINCT Contact.InvitationSource FROM Contact " + fromJoinAndWhere + " ORDER BY Contact.InvitationSource", parameters)
                .Select(row => row[0] as string).Where(s => s != null).ToList();
        }
    }
}
