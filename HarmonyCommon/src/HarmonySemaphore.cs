/*
 * SemaphoreSlim wrapper whose hiding WaitAsync and Release overloads can log the caller's member
 * name and the current count, and which ignores releases that would push the count past a fixed
 * limit.
 */
using System.Runtime.CompilerServices;
using Serilog;

namespace HarmonyCommon;

public class HarmonySemaphore<T> : SemaphoreSlim
{
    private static readonly ILogger Log = Serilog.Log.ForContext<T>();
    
    private readonly bool verbose;

    /// <summary>
    /// The ceiling Release respects: 1 by default, max(1, initialCount) for the single-count
    /// constructor (0 gives 1), or maxCount.
    /// </summary>
    private readonly int releaseLimit = 1;

    public HarmonySemaphore(bool verbose = false) : base(1)
    {
        // Only this constructor can switch logging on; the others always leave it off.
        this.verbose = verbose;
    }

    public HarmonySemaphore(int initialCount) : base(initialCount)
    {
        releaseLimit = Math.Max(1, initialCount);
    }
    
    public HarmonySemaphore(int initialCount, int maxCount) : base(initialCount, maxCount)
    {
        releaseLimit = maxCount;
    }

    /// <summary>
    /// These methods hide the base members with new, so a call through a SemaphoreSlim reference
    /// skips the logging and the release limit.
    /// </summary>
    public new Task WaitAsync(CancellationToken cancellationToken, [CallerMemberName] string callerName = "")
    {
        if (verbose)
        {
            Log.Information("Locked by {CallerName} with count {CurrentCount}", callerName, CurrentCount);
        }
        return base.WaitAsync(cancellationToken);
    }
    
    public new Task WaitAsync(TimeSpan timeout, [CallerMemberName] string callerName = "")
    {
        // A timeout ends in a cancellation exception rather than in a false result.
        var cancellationTokenSource = new CancellationTokenSource();
        cancellationTokenSource.CancelAfter(timeout);
        if (verbose)
        {
            Log.Information("Locked by {CallerName} with count {CurrentCount}", callerName, CurrentCount);
        }
        return base.WaitAsync(cancellationTokenSource.Token);
    }
    
    public new void Release([CallerMemberName] string callerName = "")
    {
        // Releases only while the count is below the holder limit, so extra releases are ignored and
        // the count stays at most at that limit.
        if (CurrentCount < releaseLimit)
        {
            if (verbose)
            {
                Log.Information("Released by {CallerName} with count {CurrentCount}", callerName, CurrentCount);
            }
            base.Release();
        }
    }
}
