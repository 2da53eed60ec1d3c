namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Where a contact's invitation source comes from (Contact.InvitationSourceType). Stored
    /// values are 0-2; any other value reads back as Person.
    /// </summary>
    public enum InvitationSourcesType
    {
        None = 0,
        Guest = 1,
        Invitee = 2,
        Person = 3
    }
}
