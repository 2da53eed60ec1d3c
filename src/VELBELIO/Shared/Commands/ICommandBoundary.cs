using System;

namespace VELBELIO.Shared.Commands
{
    /// <summary>
    /// A scope that groups the commands run inside it; disposing it closes the scope.
    /// </summary>
    public interface ICommandBoundary : IDisposable
    {
        /// <summary>Drops the boundary: its commands are not kept.</summary>
        void Cancel();
    }
}
