using System;
using System.Threading;

namespace VELBELIO.Shared
{
    /// <summary>
    /// What work run by IRunWithProgressService gets: a cancel token and a progress sink (0..1).
    /// </summary>
    public interface IRunWithProgressContext
    {
        CancellationToken CancellationToken { get; }

        IProgress<double> Progress { get; }
    }
}
