using System;

namespace TaldaTor.Shared.Contacts
{
    /// <summary>Contact detail flag bits (ContactDetail.Flags, a long column).</summary>
    [Flags]
    public enum ContactFlag : long
    {
        None = 0
    }
}
