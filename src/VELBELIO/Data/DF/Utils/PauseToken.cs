using System.Threading;
using System.Threading.Tasks;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Lets work wait while its PauseTokenSource is paused.
    /// </summary>
    public class PauseToken
    {
        private readonly PauseTokenSource _source;

        internal PauseToken(PauseTokenSource source)
        {
            _source = source;
        }

        /// <summary>
        /// Completes at once when not paused, otherwise when resumed; a cancelled token ends the wait with TaskCanceledException.
        /// </summary>
        public async Task WaitWhilePausedAsync(CancellationToken cancellationToken)
        {
            var resumed = _source.WaitWhilePausedAsync();
            if (resumed.IsCompleted || !cancellationToken.CanBeCanceled)
            {
                await resumed.ConfigureAwait(false);
                return;
            }
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (cancellationToken.Register(() => cancelled.TrySetCanceled(cancellationToken)))
            {
                await (await Task.WhenAny(resumed, cancelled.Task).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }
    }
}
