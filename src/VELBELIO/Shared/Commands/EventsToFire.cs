using System;

namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// Events the command manager raises after a command ran or was undone.
    /// </summary>
    [Flags]
    public enum EventsToFire
    {
        None = 0,
        DataChanged = 1,
        ChangeLog = 2,
        All = DataChanged | ChangeLog
    }
}
