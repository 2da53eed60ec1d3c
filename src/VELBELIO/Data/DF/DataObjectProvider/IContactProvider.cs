using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Contact table (people the tree is shared with and their invitations).</summary>
    public interface IContactProvider : IDataObjectProvider
    {
        /// <summary>Deletes the rows matching the filter (all when it is empty).</summary>
        void DeleteData(string filter, params object[] parameters);
        void StopSharingAll();
        void StopSharingForEmail(string email);
        void SetInvitedStatusForEmails(IEnumerable<string> invitationSources, int status, int? acceptedStatus);
        /// <summary>(InvitationSource, Status) of the contacts of one source type (all when null).</summary>
        IEnumerable<(string, int)> GetInvitationSources(int? invitationSourcesType);
        ICollection<string> GetInvitationSourcesByGroupAndStatus(string guestId, int? status, int? invitationSourcesType);
        ICollection<string> GetHiddenInvitedGuestsSources(int? invitationSourcesType);
        IEnumerable<long> GetPersonIDs();
        long InvitedGuestCount();
        long InvitationNotSentCount();
        /// <summary>(group id, group name) of each guest, keyed by guest id.</summary>
        Dictionary<string, (long, string)> GetGuestsGroupsDict();
        bool ContainsInvitationSource(string invitationSource);
    }
}
