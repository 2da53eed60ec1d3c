/*
 * Represents a pause as a TaskCompletionSource held under a lock. Setting IsPaused true creates
 * one; setting it false completes it and clears it. WaitWhilePausedAsync, which PauseToken calls,
 * hands out its task.
 */
using System.Threading.Tasks;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Pauses and resumes work that waits on its Token.
    /// </summary>
    public class PauseTokenSource
    {
        private readonly object _sync = new object();
        private TaskCompletionSource<bool> _paused;

        public bool IsPaused
        {
            get
            {
                lock (_sync)
                    return _paused != null;
            }
            set
            {
                TaskCompletionSource<bool> toRelease = null;
                lock (_sync)
                {
                    if (value)
                    {
                        // Pausing again keeps the current source, so earlier waiters are released
                        // by the same resume.
                        if (_paused == null)
                            _paused = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    }
                    else
                    {
                        toRelease = _paused;
                        _paused = null;
                    }
                }
                // Completed after the lock is left, so no waiter code runs while _sync is held.
                toRelease?.TrySetResult(true);
            }
        }

        public PauseToken Token
        {
            get { return new PauseToken(this); }
        }

        /// <summary>
        /// A task that completes when the source is not (or no longer) paused.
        /// </summary>
        internal Task WaitWhilePausedAsync()
        {
            lock (_sync)
                return _paused?.Task ?? Task.CompletedTask;
        }
    }
}
