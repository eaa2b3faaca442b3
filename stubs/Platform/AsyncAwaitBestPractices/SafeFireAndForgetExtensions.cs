// Stand-in for AsyncAwaitBestPractices' SafeFireAndForget (package not served here).
namespace AsyncAwaitBestPractices;

public static class SafeFireAndForgetExtensions
{
    /// <summary>
    /// Lets the task run without awaiting it; an exception it ends with is observed and passed to
    /// onException instead of being lost or crashing the process.
    /// </summary>
    public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            onException?.Invoke(ex);
        }
    }
}
