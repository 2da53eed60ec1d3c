/*
 * Declares the manager for contact details: a person's name, birth date, sex and notes, taken from
 * a ContactProvider and identified by that provider plus the provider's own ID. Lookups go from
 * the provider and ID pair to the matched person ID, the guest ID or the detail record IDs, and
 * from a person ID back to its details.
 */
using System.Collections.Generic;

using VELBELIO.Data.DB;
using TaldaTor.Shared.Contacts;
using System.Drawing;

namespace VELBELIO.Data.NextDB.Managers
{
  public interface IDbContactDetailManager : IDbDataManager
  {
    #region Create

    /// <summary>
    /// Only flags, invitationData and thumbnail have defaults; preferredEmailContactID and personID
    /// are nullable but must still be passed.
    /// </summary>
    IDbContactDetail CreateContactDetail(
      string familyName, 
      string givenName, 
      string nameSuffix, 
			string birthDate, 
      string sex, 
      string notes, 
      long? preferredEmailContactID,
      long? personID, 
      ContactProvider provider, 
      string providerID, 
      string guestId, 
      ContactFlag flags = default,
			string invitationData = null,
			Image thumbnail = null);

    #endregion

    void CommitChangesNow();
    
    bool ContainsContact(ContactProvider provider, string providerId);

    void RemoveItemsWithoutSources();

    long? GetPersonIdByProvider(ContactProvider provider, string providerId);

    string GetGuestIdByProvider(ContactProvider provider, string providerId);

    IList<long> GetDetailsIdsForProviderAndProviderId(ContactProvider provider, string providerId);

    IEnumerable<IDbContactDetail> GetContactDetailsByMatchedPersonId(long? personID);
  }
}
