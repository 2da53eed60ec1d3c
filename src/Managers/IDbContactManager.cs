/*
 * Declares the manager for invitation contacts. Each contact holds an invitation source, its type
 * and status, a hidden flag and an author, and can link to an IDbContactDetail. Queries filter by
 * source type, status or guest ID, and count invited guests or unsent invitations. Bulk operations
 * stop sharing, set one status for many sources, or remove hidden guests who were not invited.
 */
using VELBELIO.Data.DB;
using TaldaTor.Shared.Contacts;
using System;
using System.Collections.Generic;
using TaldaTor.Shared;
using VELBELIO.Data.NextDB.Managers.Data;

namespace VELBELIO.Data.NextDB.Managers
{
  public interface IDbContactManager : IDbDataManager
  {
    #region Create
    IDbContact CreateContact(
      string invitationSource,
      InvitationSourcesType type,
      InvitationStatus status,
      bool hidden,
      string authorId,
      IDbContactDetail contactDetail = null,
      DateTime? acceptedModifyDate = null,
      DateTime? docViewedDate = null);

    bool HasAnyRecords();

    void DeleteDataFromTable();

    void StopSharingAll();

    void StopSharingForEmail(string email);

    /// <summary>
    /// Applies the single status argument to every source in the batch.
    /// </summary>
    void SetInvitedStatusForEmails(IEnumerable<string> invitationSources, InvitationStatus status);

    /// <summary>
    /// All invitation sources from Contact table
    /// </summary>
    /// <returns>
    /// Returns invitation sources and and invitation status (sent/not sent)
    /// </returns>
    IEnumerable<(string InvitationSource, InvitationStatus Status)> GetInvitationSources(InvitationSourcesType? invitationSourcesType = default);

    void RemoveHiddenNotInvitedGuests();

    IEnumerable<long> GetPersonIDs();

    /// <summary>
    /// status has no default, so callers must pass it even when it is null; only sourceType may be
    /// left out.
    /// </summary>
    ICollection<string> GetInvitationSourcesByGroupAndStatus(string guestId, InvitationStatus? status, InvitationSourcesType? sourceType = default);

    long InvitedGuestCount();

    long InvitationNotSentCount();

    /// <summary>
    /// Each string key maps to a pair of person ID and guest ID.
    /// </summary>
    Dictionary<string, (long personId, string guestId)> GetGuestsGroupsDict();

    bool ContainsInvitationSource(string source);

    IDbContact GetByInvitationSource(string source);

    void CommitChangesNow();

    void RemoveInvitationSourcesForDetailRecord(long contactDetailRecordId, InvitationSourcesType invitationSourcesType);

    ICollection<string> GetHiddenInvitedGuestsSources(InvitationSourcesType? invitationSourcesType = default);

    IEnumerable<IDbContact> GetContactsByContactDetailId(long contactDetailRecordId);
    #endregion
  }
}
