namespace TaldaTor.Shared.Contacts
{
    /// <summary>
    /// Account provider of a contact detail (ContactDetail.Provider); stored values 0-8 are
    /// valid, VelbelioDesktop is the default.
    /// </summary>
    public enum ContactProvider
    {
        VelbelioDesktop = 0
    }
}
