using System;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Runs work while showing progress; false means the run was cancelled.
    /// </summary>
    public interface IRunWithProgressService
    {
        bool RunWithProgress(Action<IRunWithProgressContext> work, string title, bool canCancel);
    }
}
