using Artemis.App.Helpers;

namespace Artemis.App.Services;

/// <summary>
/// Time-limited support trace session shown in the page toolbar.
/// </summary>
public interface ISupportTraceService
{
    bool IsAvailable { get; }
    bool IsRunning { get; }
    TimeSpan Remaining { get; }
    event EventHandler? StateChanged;
    event EventHandler? Tick;
    Task ToggleAsync();
    /// <summary>Keeps the result of the last logs sent to support (also those sent outside a trace).</summary>
    void SetLastResult(SupportLogsSendResult? result);
    /// <summary>Starts a trace that stops by itself after <paramref name="duration"/>.</summary>
    Task StartAsync(TimeSpan duration, string startMessage);
    /// <summary>The result of the running trace's send, once it stopped.</summary>
    Task<SupportLogsSendResult?> WaitForStopAsync();
}
