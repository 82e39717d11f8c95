/*
 * Declares a cancellation token getter, an event raised on cancellation and a Cancel method.
 */
namespace HarmonyReaderCommon.Interfaces;

public interface ICancellationInterface
{
    public CancellationToken GetCancellationToken();
    public event Action OnCancellation;
    public void Cancel();
}
