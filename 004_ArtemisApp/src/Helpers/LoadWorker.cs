using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Artemis.App.Helpers;

/// <summary>
/// The load work a page waits for before it is ready: the page starts it, waits for it and marks
/// it done once it finished.
/// </summary>
public static class LoadWorker
{
    private static readonly ConditionalWeakTable<Page, Task> Work = new();

    /// <summary>Starts the page's load work; waits on the page wait for it until it is marked done.</summary>
    public static void Run(Page page, Func<Task> work) => Work.AddOrUpdate(page, work());

    /// <summary>Completes when the page's load work did (at once without any); its failure is thrown here.</summary>
    public static Task WaitAsync(Page page, object waiter)
    {
        Trace.WriteLine($"[LoadWorker] {waiter?.GetType().Name} waits for the load of {page.GetType().Name}");
        return Work.TryGetValue(page, out var work) ? work : Task.CompletedTask;
    }

    /// <summary>The page's load work finished: later waits don't wait.</summary>
    public static void Success(Page page) => Work.Remove(page);
}
