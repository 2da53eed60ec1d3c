using System;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Receives errors that the library reports instead of throwing.
    /// </summary>
    public interface IExceptionNotifyee
    {
        void HandleException(Exception exception);
    }
}
