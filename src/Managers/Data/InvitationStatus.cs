namespace VELBELIO.Data.NextDB.Managers
{
    public enum InvitationStatus
    {
        Invited,
        NotInvited,
        Pending,
        Sent
    }
}
