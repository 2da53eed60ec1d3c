using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Contacts the tree is shared with (the Contact table).</summary>
    public class SQLiteContactProvider : SQLiteDataObjectProvider, IContactProvider
    {
        public SQLiteContactProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Contact).Table)
        {
        }

        #region Pending

        public void DeleteData(string filter, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void StopSharingAll()
        {
            throw new NotImplementedException();
        }

        public void StopSharingForEmail(string email)
        {
            throw new NotImplementedException();
        }

        public void SetInvitedStatusForEmails(IEnumerable<string> invitationSources, int status, int? acceptedStatus)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<(string, int)> GetInvitationSources(int? invitationSourcesType)
        {
            throw new NotImplementedException();
        }

        public ICollection<string> GetInvitationSourcesByGroupAndStatus(string guestId, int? status, int? invitationSourcesType)
        {
            throw new NotImplementedException();
        }

        public ICollection<string> GetHiddenInvitedGuestsSources(int? invitationSourcesType)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPersonIDs()
        {
            throw new NotImplementedException();
        }

        public long InvitedGuestCount()
        {
            throw new NotImplementedException();
        }

        public long InvitationNotSentCount()
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, (long, string)> GetGuestsGroupsDict()
        {
            throw new NotImplementedException();
        }

        public bool ContainsInvitationSource(string invitationSource)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
