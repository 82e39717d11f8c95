// Stand-in for the AsyncAwaitBestPractices package (not served): the SafeFireAndForget extension the code calls.
namespace AsyncAwaitBestPractices;

public static class SafeFireAndForgetExtensions
{
    /// <summary>Runs the task without awaiting it; an exception it throws goes to onException.</summary>
    public static async void SafeFireAndForget(this Task task, Action<Exception>? onException = null)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex) when (onException != null)
        {
            onException(ex);
        }
    }
}
