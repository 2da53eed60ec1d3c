/*
 * Four invitation states, numbered implicitly from zero in declared order.
 */
namespace VELBELIO.Data.NextDB.Managers.Data
{
    public enum InvitationStatus
    {
        Invited,
        NotInvited,
        Pending,
        Sent
    }
}
