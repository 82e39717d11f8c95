/*
 * Makes a CancellationToken awaitable: the await resumes when the token is cancelled and then
 * always throws OperationCanceledException.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace HarmonyCommon.Models;

public static class AsyncExtensions
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static CancellationTokenAwaiter GetAwaiter(this CancellationToken ct)
    {
        return new CancellationTokenAwaiter { CancellationToken = ct };
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct CancellationTokenAwaiter : INotifyCompletion, ICriticalNotifyCompletion
    {
        internal CancellationToken CancellationToken;

        public CancellationTokenAwaiter(CancellationToken cancellationToken)
        {
            this.CancellationToken = cancellationToken;
        }

        public object GetResult()
        {
            if (this.IsCompleted)
            {
                throw new OperationCanceledException();
            }

            throw new InvalidOperationException("The cancellation token has not yet been cancelled.");
        }

        public bool IsCompleted => this.CancellationToken.IsCancellationRequested;

        public void OnCompleted(Action continuation)
        {
            // The continuation runs on cancellation; a token that is never cancelled leaves the
            // awaiting code suspended.
            this.CancellationToken.Register(continuation);
        }

        public void UnsafeOnCompleted(Action continuation)
        {
            this.CancellationToken.Register(continuation);
        }
    }
}
