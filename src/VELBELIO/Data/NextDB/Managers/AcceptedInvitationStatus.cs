namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>Accepted status the contact provider records when an invitation is sent.</summary>
    public enum AcceptedInvitationStatus
    {
        Active = 1
    }
}
