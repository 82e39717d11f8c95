/*
 * Hands out one shared cancellation token and an OnCancellation event. Cancel runs the event
 * handlers first, logging any exception they throw, and then cancels the token.
 */
using System;
using System.Threading;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyReaderCommon.Cancellation;

public class CancellationService : ICancellationInterface
{
    private readonly CancellationTokenSource cancellationTokenSource = new();

    public CancellationToken GetCancellationToken()
    {
        return cancellationTokenSource.Token;
    }

    public event Action OnCancellation;

    public void Cancel()
    {
        try
        {
            OnCancellation?.Invoke();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in cancelling service");
        }

        // This call sits after the try, so a handler that throws does not stop the token from
        // being cancelled.
        cancellationTokenSource.Cancel();
    }
}
