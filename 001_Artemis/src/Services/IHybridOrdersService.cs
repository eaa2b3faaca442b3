namespace Artemis.Services
{
    /// <summary>
    /// Hybrid orders: the venue's orders shared with the cloud, pulled into the local database, the
    /// local order tasks pushed, the device's order locks kept alive.
    /// </summary>
    public interface IHybridOrdersService
    {
        /// <summary>Whether the cloud has hybrid orders on (as last asked).</summary>
        bool IsEnabled { get; }

        /// <summary>Asks the cloud whether hybrid orders are on and keeps its settings.</summary>
        Task RefreshEnabledAsync(CancellationToken token);

        Task PullAsync(CancellationToken token);

        Task PushPendingAsync(CancellationToken token);

        Task TouchLocksAsync(CancellationToken token);
    }
}
